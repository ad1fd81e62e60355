/*
 * Reads a cloud name and the gateway arguments, loads the registration and security sections of
 * Setting.ini, then builds one of four registration objects, sets its parameters and calls
 * RegisterDevice. The process exits with RegisterDevice's return value. The cloud name decides
 * both how many arguments are expected and which branch runs. In every branch args[1] and args[2]
 * are the gateway address and token, and args[3] and args[4] are the device uuid and mac. Only the
 * CS branch checks the host and token first, and it skips registration when that check returns
 * non-zero.
 */
using System;
using System.Net;

namespace IIoTEnablement.Example
{
    /// <summary>
    /// Registers one gateway with one cloud, as the tool calls the library: the cloud settings come
    /// from Setting.ini in the working directory, the gateway and device from the arguments.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // ToLower makes the cloud name case-insensitive. With no arguments the empty string
            // matches no name, so the usage text is printed.
            string cloud = args.Length > 0 ? args[0].ToLower() : string.Empty;
            // The count includes the cloud name. thingworx adds url, user and password to the five
            // common arguments (8), and aws adds the policy name (6). An unknown name also gets 5
            // here, but the name check below rejects it.
            int argCount = cloud == "thingworx" ? 8 : cloud == "aws" ? 6 : 5;

            if ((cloud != "selmeria" && cloud != "thingworx" && cloud != "aws" && cloud != "azure") || args.Length != argCount)
            {
                Console.WriteLine("usage: Example selmeria|azure <gateway address> <gateway token> <uuid> <mac>");
                Console.WriteLine("       Example thingworx <gateway address> <gateway token> <uuid> <mac> <ThingWorx url> <user> <password>");
                Console.WriteLine("       Example aws <gateway address> <gateway token> <uuid> <mac> <policy name>");
                // Exit code 2 reports a usage error.
                return 2;
            }

            var registrationSetting = new RegistrationSetting();
            var securitySetting = new SecuritySetting();
            // Both getters read Setting.ini from the current directory, so the tool must be
            // started where that file is.
            Setting.GetRegistrationSetting(ref registrationSetting);
            Setting.GetSecuritySetting(ref securitySetting);

            if (securitySetting.ignoreSSLCertificateError == 1)
            {
                ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            }

            var logger = new Logger();
            // The MAC is used twice, as both the device's mac and its displayName.
            var remoteControlInfo = new RemoteControlCS { uuid = args[3], mac = args[4], displayName = args[4] };
            int result = 0;

            if (cloud == "selmeria")
            {
                // A non-zero result skips registration and becomes the exit code.
                result = SelmeriaCSRegistration.ValidateCSHost(registrationSetting.csHost, registrationSetting.apiToken);

                if (result == 0)
                {
                    var registration = new SelmeriaCSRegistration();
                    registration.SetRegistrationParameters(registrationSetting.csHost, registrationSetting.apiToken, args[1], args[2], remoteControlInfo);
                    // Keepalive 55 and the mqtt protocol are fixed here; the broker host and port
                    // come from the settings file.
                    registration.SetDeviceParameters(new RemoteControlCG { keepalive = 55, remoteHost = registrationSetting.csBrokerHost, remotePort = registrationSetting.brokerPort, remoteProtocol = "mqtt" });
                    result = registration.RegisterDevice();
                }
            }
            else if (cloud == "thingworx")
            {
                var registration = new ThingWorxRegistration();
                // The ThingWorx URL is passed twice: as the registration host and as serverUrl in
                // the ThingWorx parameters.
                registration.SetRegistrationParameters(args[5], args[1], args[2], remoteControlInfo);
                registration.SetThingWorxCSParameters(new ThingWorxCSInfo { serverUrl = args[5], serverLoginUserName = args[6], serverLoginPassword = args[7] });
                result = registration.RegisterDevice();
            }
            else if (cloud == "aws")
            {
                var registration = new AWSRegistration();
                registration.SetRegistrationParameters(registrationSetting.awsHost, args[1], args[2], remoteControlInfo);
                registration.SetAWSRootCAFilePath(registrationSetting.awsRootKeyPath);
                // The policy name from the command line goes to SetAWSPolicyArn as given.
                registration.SetAWSPolicyArn(args[5]);
                result = registration.RegisterDevice();
            }
            else
            {
                var registration = new AzureRegistration();
                // Azure takes the hub connection string from the settings where the other clouds
                // take a host.
                registration.SetRegistrationParameters(registrationSetting.azureConnectionString, args[1], args[2], remoteControlInfo);
                result = registration.RegisterDevice();
            }

            logger.LogEvent("[Info]:Example {0} registration returned {1}", cloud, result);
            Console.WriteLine("result = {0}", result);

            // RegisterDevice's result is the exit code, so a calling script sees 0 on success.
            return result;
        }
    }
}

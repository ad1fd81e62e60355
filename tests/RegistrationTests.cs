/*
 * Runs each registration class end to end against the CS, the gateway, ThingWorx, the AWS CLI and
 * an Azure hub, all located through Standins, then reads back what each service holds. The CS
 * tests check that the gateway gets the uuid and psk the CS issued, and that a refused push
 * removes the CS entry. The ThingWorx test checks that only the gateway's app_key changes. The AWS
 * tests check the thing, certificate, policy and uploaded files, and that a failing CLI call
 * uploads nothing. The Azure tests check the connection string written to the gateway.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace IIoTEnablement.Tests
{
    public class SelmeriaCSRegistrationTests
    {
        /// <summary>
        /// Every CS test registers through this helper, so the parameters and the stdin line are
        /// the same each time; only the device and the gateway token vary.
        /// </summary>
        static int Register(RemoteControlCS device, string gatewayToken)
        {
            var registration = new SelmeriaCSRegistration();
            registration.SetRegistrationParameters(Standins.CSHost, Standins.Get("CS_TOKEN"), Standins.GatewayAddress, gatewayToken, device);
            registration.SetDeviceParameters(new RemoteControlCG { keepalive = 30, remoteHost = "broker.test", remotePort = 1883, remoteProtocol = "mqtt" });
            // RegisterDevice waits for a line on standard input before the push.
            Console.SetIn(new StringReader(Environment.NewLine));
            return registration.RegisterDevice();
        }

        [Fact]
        public void ValidateCSHostAcceptsOnlyTheCSToken()
        {
            // ValidateCSHost returns 0 for the CS token and -1 for any other token.
            Assert.Equal(0, SelmeriaCSRegistration.ValidateCSHost(Standins.CSHost, Standins.Get("CS_TOKEN")));
            Assert.Equal(-1, SelmeriaCSRegistration.ValidateCSHost(Standins.CSHost, "another-token"));
        }

        [Fact]
        public void RegisterDevicePushesTheIssuedUuidAndPskToTheGateway()
        {
            var device = Standins.NewDevice();

            Assert.Equal(0, Register(device, Standins.Get("GATEWAY_TOKEN")));

            var registered = Standins.CSDevices().Single(d => (string)d["mac"] == device.mac);
            var remoteControl = Standins.Gateway("api/v1/system/remotecontrol");
            // The CS replaces the caller's uuid with its own, so the gateway must carry the issued
            // uuid, not device.uuid.
            Assert.NotEqual(device.uuid, (string)registered["uuid"]);
            Assert.Equal((string)registered["uuid"], (string)remoteControl["deviceUUID"]);
            Assert.Equal((string)registered["psk"], (string)remoteControl["psk"]);
            // The broker host and port come from SetDeviceParameters, not from the CS.
            Assert.Equal("broker.test", (string)remoteControl["remoteHost"]);
            Assert.Equal(1883, (int)remoteControl["remotePort"]);
        }

        [Fact]
        public void RegisterDeviceUndoesTheRegistrationWhenTheGatewayRefuses()
        {
            var device = Standins.NewDevice();

            // With a wrong gateway token the push fails. RegisterDevice returns -1 and deletes the
            // CS entry it had just created, so no entry with this mac remains.
            Assert.Equal(-1, Register(device, "wrong-token"));

            Assert.DoesNotContain(Standins.CSDevices(), d => (string)d["mac"] == device.mac);
        }
    }

    public class ThingWorxRegistrationTests
    {
        [Fact]
        public void RegisterDeviceSetsTheNewKeysIdAsTheGatewaysAppKey()
        {
            var device = Standins.NewDevice();
            // Read before registering, so every other ThingWorx field can be compared afterwards.
            var before = Standins.Gateway("api/v1/cloud/thingworx");
            var registration = new ThingWorxRegistration();
            registration.SetRegistrationParameters("http://127.0.0.1:" + Standins.Get("TWX_PORT"), Standins.GatewayAddress, Standins.Get("GATEWAY_TOKEN"), device);
            registration.SetThingWorxCSParameters(new ThingWorxCSInfo { serverLoginUserName = Standins.Get("TWX_USER"), serverLoginPassword = Standins.Get("TWX_PASSWORD") });

            Assert.Equal(0, registration.RegisterDevice());

            // The application key is named after the device uuid; GetKeyID returns its id in
            // rows[0].KeyID.
            string keyId = (string)Standins.ThingWorxKeyId(device.uuid)["rows"][0]["KeyID"];
            var after = Standins.Gateway("api/v1/cloud/thingworx");
            Assert.Equal(keyId, (string)after["app_key"]);
            // Writing the new key into the earlier snapshot makes the string comparison prove that
            // app_key was the only field that changed.
            before["app_key"] = keyId;
            Assert.Equal(before.ToString(), after.ToString());
        }
    }

    public class AWSRegistrationTests
    {
        /// <summary>
        /// The gateway resource that AWS registration uploads its certificate files and settings
        /// to; both AWS tests read it back.
        /// </summary>
        const string Upload = "api/v1/helper/upload?resource=/modbusawsiot";

        static int Register(RemoteControlCS device, string serverUrl, string policyName)
        {
            // Each run starts in IIOT_WORKDIR, because the library works in the current directory.
            Directory.SetCurrentDirectory(Standins.Get("IIOT_WORKDIR"));
            var registration = new AWSRegistration();
            registration.SetRegistrationParameters(serverUrl, Standins.GatewayAddress, Standins.Get("GATEWAY_TOKEN"), device);
            registration.SetAWSRootCAFilePath(Standins.Get("GATEWAY_CERT"));
            registration.SetAWSPolicyArn(policyName);
            return registration.RegisterDevice();
        }

        [Fact]
        public void RegisterDeviceMakesAThingWithACertificateAndUploadsItsFiles()
        {
            var device = Standins.NewDevice();
            // The account's iot:Data-ATS endpoint serves as serverUrl and must reappear as
            // targethost in the upload.
            string serverUrl = (string)Standins.Aws("iot describe-endpoint --endpoint-type iot:Data-ATS")["endpointAddress"];

            Assert.Equal(0, Register(device, serverUrl, Standins.Get("AWS_POLICY_NAME")));

            // Single asserts that exactly one certificate is attached to the new thing.
            string certificateArn = (string)Standins.Aws("iot list-thing-principals --thing-name " + device.uuid)["principals"].Single();
            var policies = Standins.Aws("iot list-attached-policies --target " + certificateArn)["policies"];
            // The certificate id is the last '/' segment of its ARN.
            var certificate = Standins.Aws("iot describe-certificate --certificate-id " + certificateArn.Split('/').Last())["certificateDescription"];
            var upload = Standins.Gateway(Upload);
            Assert.Equal(Standins.Get("AWS_POLICY_NAME"), (string)policies.Single()["policyName"]);
            Assert.Equal(File.ReadAllText(Standins.Get("GATEWAY_CERT")), (string)upload["files"]["rootcafilename"]);
            Assert.Equal((string)certificate["certificatePem"], (string)upload["files"]["certificatefilename"]);
            // The private key has nothing to compare against here, so only its PEM marker is
            // checked.
            Assert.Contains("PRIVATE KEY", (string)upload["files"]["privatekeyfilename"]);
            var settings = upload["jsonData"];
            // The thing name and client id are both the device uuid, the topic is that thing's
            // shadow update topic, and port is the string 8883.
            Assert.Equal(new[] { device.uuid, device.uuid, "$aws/things/" + device.uuid + "/shadow/update", serverUrl, "8883" },
                new[] { "mythingname", "clientid", "topic", "targethost", "port" }.Select(name => (string)settings[name]));
        }

        [Fact]
        public void RegisterDeviceStopsAtAFailingCLICallAndUploadsNothing()
        {
            // attach-principal-policy fails: the account has no such policy.
            var device = Standins.NewDevice();
            // RegisterDevice returns -1, and the upload must not name this device. Gateway with
            // orNothing returns null on a 404, and ?. then yields null, which still differs from
            // the uuid.
            Assert.Equal(-1, Register(device, "iot.test", "no-such-policy"));
            Assert.NotEqual(device.uuid, (string)Standins.Gateway(Upload, true)?["jsonData"]["mythingname"]);

            // create-thing fails at once with nothing on standard output: nothing answers there.
            string endpoint = Standins.Get("AWS_ENDPOINT_URL");
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL", "http://127.0.0.1:9");
            // A single attempt keeps the CLI from retrying, so the first call fails quickly.
            Environment.SetEnvironmentVariable("AWS_MAX_ATTEMPTS", "1");
            try
            {
                device = Standins.NewDevice();
                Assert.Equal(-1, Register(device, "iot.test", Standins.Get("AWS_POLICY_NAME")));
            }
            finally
            {
                // Restored in finally so that later tests reach the configured endpoint even when
                // the assert throws.
                Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL", endpoint);
                Environment.SetEnvironmentVariable("AWS_MAX_ATTEMPTS", null);
            }
            Assert.NotEqual(device.uuid, (string)Standins.Gateway(Upload, true)?["jsonData"]["mythingname"]);
        }
    }

    public class AzureRegistrationTests
    {
        static int Register(string gatewayToken)
        {
            Directory.SetCurrentDirectory(Standins.Get("IIOT_WORKDIR"));
            var registration = new AzureRegistration();
            // Each call registers a new random device.
            registration.SetRegistrationParameters(Standins.Get("AZURE_CONNECTION_STRING"), Standins.GatewayAddress, gatewayToken, Standins.NewDevice());
            return registration.RegisterDevice();
        }

        [Fact]
        public void RegisterDevicePutsAConnectionStringForTheHubOnTheGateway()
        {
            // The first ';' segment of the hub's connection string is the prefix the gateway's
            // device connection string must start with.
            string hostName = Standins.Get("AZURE_CONNECTION_STRING").Split(';')[0];

            Assert.Equal(0, Register(Standins.Get("GATEWAY_TOKEN")));

            Assert.StartsWith(hostName + ";DeviceId=", (string)Standins.Gateway("api/v1/cloud/azure")["connection_string"]);
        }

        [Fact]
        public void RegisterDeviceReturnsTheHelpersCodeWhenTheGatewayRefuses()
        {
            // The gateway's refusal comes back as 1, not -1: RegisterDevice passes on the helper's
            // code unchanged.
            Assert.Equal(1, Register("wrong-token"));
        }
    }
}

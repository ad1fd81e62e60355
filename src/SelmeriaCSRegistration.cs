/*
 * Registers a CG on a CS server and then pushes the resulting key to the CG. Callers store the
 * server URL, API token, CG IPv6 address, CG access token and a starting RemoteControlCS record
 * with SetRegistrationParameters, and may replace the broker protocol, host, port and keep-alive
 * with SetDeviceParameters. RegisterDevice asks DeviceManager to register on the CS, sends the
 * returned uuid and psk with the broker settings to the CG through ApplyPSKToCG, and unregisters
 * from the CS if that second step fails. ValidateCSHost is a separate static check of host and
 * token.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using RestSharp;



namespace IIoTEnablement
{
    /// <summary>
    /// RegisterDevice and the methods it calls read everything from private fields, so the Set
    /// methods must run first or empty strings are used.
    /// </summary>
    public class SelmeriaCSRegistration : IRegistration
	{
        private RemoteControlCS _remoteControlInfo;
        private Logger _logger;
        private string _serverUrl = string.Empty;
        private string _apiToken = string.Empty;
        private string _deviceIpv6Address = string.Empty;
        private string _deviceAccessToken = string.Empty;

        /// <summary>
        /// These broker defaults reach the CG through ApplyPSKToCG unless SetDeviceParameters
        /// replaces them.
        /// </summary>
        private string _remoteProtocol = "mqtt";
        private string _remoteBrokerHost = string.Empty;
        private int _remotePort = 8883;
        private int _keepAlive = 55;


        public SelmeriaCSRegistration()
        {
            // The parameterless Logger falls back to a dated path under the current directory on
            // its first LogEvent call.
            _logger = new Logger();
        }

        /// <summary>
        /// Returns 0 when a HEAD request to api/v1/devices carrying the token answers 200 OK, and
        /// -1 for any other status or any exception, such as a null serverUrl.
        /// </summary>
        public static int ValidateCSHost(string serverUrl, string apiToken)
        {
            string modHost = string.Empty;
            int rtnValue = 0;

            try
            {

                if (serverUrl.ToLower().Contains("http://"))
                {
                    modHost = serverUrl;
                }
                else if (serverUrl.ToLower().Contains("https://"))
                {
                    modHost = serverUrl;
                }
                else
                {
                    modHost = string.Format("http://{0}", serverUrl);
                }

                var client = new RestClient(modHost);

                var request = new RestRequest("api/v1/devices", Method.HEAD);
                request.RequestFormat = DataFormat.Json;
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("mx-api-token", apiToken);

                var response = client.Execute(request);


                if (response.StatusCode == HttpStatusCode.OK)
                {
                    rtnValue = 0;
                }
                else
                {
                    rtnValue = -1;                   
                }
            }
            catch (Exception)
            {
                rtnValue = -1;
            }

            return rtnValue;

        }
        /// <summary>
        /// Returns 0 only when both the CS registration and the psk push to the CG succeed; every
        /// other path returns -1, even when the rollback unregister succeeds.
        /// </summary>
        public int RegisterDevice()
        {
            int rtnValue = -1;

            RemoteControlCS remoteControlInfo;

            // If the ref call below assigns a new record, only this local sees it;
            // _remoteControlInfo keeps the one given to SetRegistrationParameters.
            remoteControlInfo = _remoteControlInfo;

            Console.WriteLine("Selmeria CS Registration");
            Console.WriteLine("serverUrl = {0}", _serverUrl);
            Console.WriteLine("deviceIpv6Address = {0}", _deviceIpv6Address);
                                    


            var result = RegisterCGToCS(_serverUrl, ref remoteControlInfo);

            // Blocks until a line is read from standard input before the result is acted on.
            Console.ReadLine();
            if (result == true)
            {

                if (ApplyPSKToCG(_deviceIpv6Address, _deviceAccessToken, remoteControlInfo) == true)
                {
                    _logger.LogEvent("[Info]:Register CG to CS...OK");
                    rtnValue = 0;

                }
                else
                {
                    _logger.LogEvent("[Info]:Register CG to CS...Fail (Unable to apply psk to CG)");

                    // Undoes the CS registration when the psk could not be applied; its outcome is
                    // only logged and leaves the -1 result unchanged.
                    var unregResult = UnRegisterCGInCS(_serverUrl, remoteControlInfo);

                    if (unregResult == true)
                    {
                        _logger.LogEvent("[Info]:UnRegister CG in CS...OK");
                    }
                    else
                    {
                        _logger.LogEvent("[Info]:Register CG in CS...Fail");
                    }


                }

            }
            else
            {
                _logger.LogEvent("[Error]:Register CG to CS...Fail (Unable to register CG to CS");
            }

            return rtnValue;
        }

        /// <summary>
        /// Only stores its arguments and always returns 0; nothing is checked or sent here.
        /// </summary>
        public int SetRegistrationParameters(string serverUrl, string apiToken, string deviceIpv6Address, string deviceAccessToken, RemoteControlCS remoteControlInfo)
        {

            int rtnValue = 0;

            _serverUrl = serverUrl;
            _apiToken = apiToken;
            _remoteControlInfo = remoteControlInfo;

            _deviceIpv6Address = deviceIpv6Address;
            _deviceAccessToken = deviceAccessToken;

            return rtnValue;
        }

        /// <summary>
        /// Copies the keep-alive, port, protocol and host that ApplyPSKToCG later sends to the CG;
        /// always returns 0.
        /// </summary>
        public int SetDeviceParameters(RemoteControlCG remoteControlInfoForDevice)
        {
            int rtnValue = 0;

            _keepAlive = remoteControlInfoForDevice.keepalive;
            _remotePort = remoteControlInfoForDevice.remotePort;
            _remoteProtocol = remoteControlInfoForDevice.remoteProtocol;
            _remoteBrokerHost = remoteControlInfoForDevice.remoteHost;

            return rtnValue;
        }

       
        /// <summary>
        /// Uses the stored _apiToken, and remoteControlInfo serves both as the request and, by ref,
        /// as the place DeviceManager hands back the registered record. On 200 OK its description,
        /// uuid and psk are printed; only OK yields true.
        /// </summary>
        public bool RegisterCGToCS(string serverName, ref RemoteControlCS remoteControlInfo)
        {

            var deviceManager = new DeviceManager();
            bool result = false;

            Console.WriteLine("Register CG to CS by MAC address");
            _logger.LogEvent("[Info]:SelmeriaCSRegistration-->Enter RegisterCGToCS");
            var returnStatus = deviceManager.RegisterCGToCS(serverName, _apiToken, remoteControlInfo, ref remoteControlInfo);

            if (returnStatus == HttpStatusCode.OK)
            {
                Console.WriteLine("returnStatus = {0}", returnStatus);
                Console.WriteLine("Description: {0}", remoteControlInfo.description);
                Console.WriteLine("UUID: {0}", remoteControlInfo.uuid);
                Console.WriteLine("PSK: {0}", remoteControlInfo.psk);
                result = true;
            }
            else
            {
                Console.WriteLine("RegisterCGToCS Error");
                result = false;
            }

            _logger.LogEvent("[Info]:SelmeriaCSRegistration-->End RegisterCGToCS");

            return result;

        }

        /// <summary>
        /// Asks DeviceManager to remove the registration described by remoteControlInfo using the
        /// stored _apiToken; only 200 OK yields true.
        /// </summary>
        public bool UnRegisterCGInCS(string serverName, RemoteControlCS remoteControlInfo)
        {

            var deviceManager = new DeviceManager();
            bool result = false;

            Console.WriteLine("UnRegister CG in CS");
            _logger.LogEvent("[Info]:SelmeriaCSRegistration-->Enter UnRegisterCGInCS");
            var returnStatus = deviceManager.UnRegisterCGInCS(serverName, _apiToken, remoteControlInfo);


            if (returnStatus == HttpStatusCode.OK)
            {
                result = true;
            }
            else
            {
                Console.WriteLine("UnRegisterCGInCS Error");
                result = false;
            }

            _logger.LogEvent("[Info]:SelmeriaCSRegistration-->End UnRegisterCGInCS");

            return result;
        }

        /// <summary>
        /// Builds a RemoteControlCG from the CS record's uuid and psk plus the stored broker
        /// settings, sends it to the CG at ipv6Address with deviceAccessToken, and returns true
        /// only for 200 OK.
        /// </summary>
        public bool ApplyPSKToCG(string ipv6Address, string deviceAccessToken, RemoteControlCS remoteControlInfo)
        {

            var result = false;

            Console.WriteLine("Apply PSK to CG");
            _logger.LogEvent("[Info]:SelmeriaCSRegistration-->Enter ApplyPSKToCG");

            var deviceManager = new DeviceManager();

            var remoteControlInfoForDevice = new RemoteControlCG();
            var responseContent = string.Empty;

            if (_serverUrl.Contains("http://"))
            {
                _serverUrl.Replace("http://", string.Empty);
            }
            else if (_serverUrl.Contains("https://"))
            {
                _serverUrl.Replace("https://", string.Empty);
            }

            remoteControlInfoForDevice.enable = true;
            remoteControlInfoForDevice.deviceUUID = remoteControlInfo.uuid;
            remoteControlInfoForDevice.keepalive = _keepAlive;
            remoteControlInfoForDevice.remoteHost = _remoteBrokerHost;
            remoteControlInfoForDevice.remotePort = _remotePort;
            remoteControlInfoForDevice.remoteProtocol = _remoteProtocol;
            remoteControlInfoForDevice.psk = remoteControlInfo.psk;


            // responseContent starts empty, is passed by ref and is printed after the call
            // whatever the status.
            var returnStatus = deviceManager.ApplyPSKToCG(deviceAccessToken, ipv6Address, remoteControlInfoForDevice, ref responseContent);
            Console.WriteLine(responseContent);

            if (returnStatus == HttpStatusCode.OK)
            {


                _logger.LogEvent("[Info]:Apply PSK to CG...OK");
                result = true;
            }
            else
            {



                _logger.LogEvent("[Error]:Apply PSK to CG...Fail");
                result = false;
            }

            _logger.LogEvent("[Info]:SelmeriaCSRegistration-->End ApplyPSKToCG");
            return result;
        }
    }
}

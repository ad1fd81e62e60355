using System;
using System.Net;
using Newtonsoft.Json;
using RestSharp;



namespace IIoTEnablement
{
    /// <summary>
    /// The REST calls behind SelmeriaCSRegistration: registers and unregisters a CG on a CS, and
    /// pushes the remote control settings with the PSK to the CG. Each returns the HTTP status.
    /// </summary>
    public class DeviceManager
    {
        /// <summary>
        /// On 200 OK, result gets the reply body: the RemoteControlCS with the uuid, psk and
        /// description that the CS assigned.
        /// </summary>
        public HttpStatusCode RegisterCGToCS(string serverName, string apiToken, RemoteControlCS remoteControlInfo, ref RemoteControlCS result)
        {
            var request = new RestRequest("api/v1/devices", Method.POST);
            request.RequestFormat = DataFormat.Json;
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("mx-api-token", apiToken);
            request.AddParameter("application/json", JsonConvert.SerializeObject(remoteControlInfo), ParameterType.RequestBody);

            IRestResponse response = new RestClient(GetServerUrl(serverName)).Execute(request);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                result = JsonConvert.DeserializeObject<RemoteControlCS>(response.Content);
            }

            return response.StatusCode;
        }

        public HttpStatusCode UnRegisterCGInCS(string serverName, string apiToken, RemoteControlCS remoteControlInfo)
        {
            var request = new RestRequest(String.Format("api/v1/devices/{0}", remoteControlInfo.uuid), Method.DELETE);
            request.RequestFormat = DataFormat.Json;
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("mx-api-token", apiToken);

            IRestResponse response = new RestClient(GetServerUrl(serverName)).Execute(request);

            return response.StatusCode;
        }

        /// <summary>
        /// responseContent gets the CG's reply body, whatever the status.
        /// </summary>
        public HttpStatusCode ApplyPSKToCG(string deviceAccessToken, string ipv6Address, RemoteControlCG remoteControlInfoForDevice, ref string responseContent)
        {
            // Allow Tls 1.2.  Note this is also the default for .net 4.7 and above.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            var request = new RestRequest("api/v1/system/remotecontrol", Method.PUT);
            request.RequestFormat = DataFormat.Json;
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Authorization", "Bearer " + deviceAccessToken);
            request.AddParameter("application/json", JsonConvert.SerializeObject(remoteControlInfoForDevice), ParameterType.RequestBody);

            IRestResponse response = new RestClient(GetDeviceUrl(ipv6Address)).Execute(request);
            responseContent = response.Content;

            return response.StatusCode;
        }

        /// <summary>
        /// The CG's base URL. A bare IPv6 literal such as fe80::1 goes in brackets to form the host;
        /// an address already in brackets, with or without a port, is kept as it is.
        /// </summary>
        public static string GetDeviceUrl(string ipv6Address)
        {
            if (Uri.CheckHostName(ipv6Address) == UriHostNameType.IPv6 && !ipv6Address.StartsWith("["))
            {
                return String.Format("https://[{0}]", ipv6Address);
            }

            return String.Format("https://{0}", ipv6Address);
        }

        /// <summary>
        /// Takes the server name in the forms ValidateCSHost accepts: a bare host gets http://.
        /// </summary>
        private static string GetServerUrl(string serverName)
        {
            if (serverName.ToLower().Contains("http://") || serverName.ToLower().Contains("https://"))
            {
                return serverName;
            }

            return string.Format("http://{0}", serverName);
        }
    }
}

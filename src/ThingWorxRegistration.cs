/*
 * Registers a device with a ThingWorx server and hands the resulting application key to the device
 * over its REST API. Callers first store the server URL, device address, bearer token and UUID
 * with SetRegistrationParameters, and the server login with SetThingWorxCSParameters.
 * RegisterDevice then runs in a fixed order. CreateApplicationKeyOnThingWorx creates a key named
 * after the device UUID and saves its ID in _thingWorxKeyInfo. GetDeviceRegistrationInfo reads the
 * device's current ThingWorx settings, and ApplyThingWorxeKeyToCG writes them back with app_key
 * set to that ID. State passes only through the private fields, so reordering the calls leaves
 * later steps reading null or empty values.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using RestSharp;
using RestSharp.Authenticators;
using Newtonsoft.Json;



namespace IIoTEnablement
{
    /// <summary>
    /// This is the class that handles the ThingWorx registration flow
    /// </summary>
    public class ThingWorxRegistration : IRegistration
    {
        /// <summary>
        /// Request and response shapes for the server's JSON; of these four nested classes, only
        /// ThingWorxKeyInfo has instances created and read in this class.
        /// </summary>
        public class ThingWorxServerRegistrationInfo
        {
            public string Name { get; set; }
            public string Description { get; set; }
            public string ThingTemplate { get; set; }
            public Boolean Active { get; set; }
        }

        public class ThingWorxKeyParams
        {
            public string Description { get; set; }
            public string Name { get; set; }
            public string User { get; set; }
            public string WhiteList { get; set; }
            public string KeyId { get; set; }
        }

        public class ThingWorxKeyInfo
        {
            public string KeyName { get; set; }
            public string KeyId { get; set; }
        }

        public class ThingWorxThingInfo
        {
            public string thingArn { get; set; }
            public string thingName { get; set; }
        }

        /// <summary>
        /// Flag values are distinct powers of two, so they can be combined with bitwise OR;
        /// PFXFilePathBad | PasswordMissing gives 4 + 8 = 12, and Success (0) means no flag is set.
        /// </summary>
        [Flags]
        private enum ExitCodes
        {
            Success = 0,
            SignToolNotInPath = 1,
            AssemblyDirectoryBad = 2,
            PFXFilePathBad = 4,
            PasswordMissing = 8,
            SignFailed = 16,
            UnknownError = 32
        }

        /// <summary>
        /// _thingWorxKeyInfo stays null until CreateApplicationKeyOnThingWorx completes; both
        /// key-applying methods dereference it, so they need that call first.
        /// </summary>
        private ThingWorxThingInfo _thingWorxThingInfo = null;
        private ThingWorxKeyInfo _thingWorxKeyInfo = null;
        private ThingWorxCSInfo _thingWorxCsInfo = null;


        /// <summary>
        /// These start empty and are filled only by SetRegistrationParameters; _serverUrl and
        /// _deviceUuid feed the server calls, _deviceIpv6Address and _deviceAccessToken the device
        /// calls.
        /// </summary>
        private string _serverUrl = String.Empty;
        private string _deviceIpv6Address = String.Empty;
        private string _deviceAccessToken = String.Empty;
        private string _deviceUuid = String.Empty;


        public int RegisterDevice()
        {
            // This fresh instance is only a placeholder: GetDeviceRegistrationInfo takes it by ref
            // and replaces it with the deserialized response.
            ThingWorxDeviceRegistrationInfo thingWorxDeviceRegInfo = new ThingWorxDeviceRegistrationInfo();
            
            // Runs first because it sets _thingWorxKeyInfo, which ApplyThingWorxeKeyToCG reads;
            // its return value, 0 in every path, becomes the result of RegisterDevice, since the
            // two device calls return nothing.
            int retVal = CreateApplicationKeyOnThingWorx();

            // Get device registration info using CG rest service
            GetDeviceRegistrationInfo(ref thingWorxDeviceRegInfo);

            ApplyThingWorxeKeyToCG(thingWorxDeviceRegInfo);
            return retVal;
        }


        /// <summary>
        /// Sends a GET to the device's api/v1/cloud/thingworx endpoint with the stored bearer
        /// token, then overwrites the caller's variable with the body deserialized into
        /// ThingWorxDeviceRegistrationInfo; the HTTP status is not consulted.
        /// </summary>
        public void GetDeviceRegistrationInfo(ref ThingWorxDeviceRegistrationInfo thingWorxDeviceRegInfo)
        {
            // Allow Tls 1.2.  Note this is also the default for .net 4.7 and above.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            RestClient client = new RestClient(DeviceManager.GetDeviceUrl(_deviceIpv6Address));

            var request = new RestRequest("api/v1/cloud/thingworx", Method.GET);

            request.RequestFormat = DataFormat.Json;

            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Authorization", "Bearer " + _deviceAccessToken);
            IRestResponse response = client.Execute(request);

            String content = response.Content;
            Console.WriteLine("Response: {0}", content);

            // Get device registration info from response metadata
            thingWorxDeviceRegInfo = JsonConvert.DeserializeObject<ThingWorxDeviceRegistrationInfo>(content);

           
        }

        /// <summary>
        /// Sends the settings read by GetDeviceRegistrationInfo back to the same path with PUT, so
        /// every other value goes back exactly as it was read.
        /// </summary>
        public void ApplyThingWorxeKeyToCG(ThingWorxDeviceRegistrationInfo thingWorxDeviceRegInfo )
        {
            // Allow Tls 1.2.  Note this is also the default for .net 4.7 and above.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            RestClient client = new RestClient(DeviceManager.GetDeviceUrl(_deviceIpv6Address));

            var request = new RestRequest("api/v1/cloud/thingworx", Method.PUT);

            request.RequestFormat = DataFormat.Json;

            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Authorization", "Bearer " + _deviceAccessToken);
            // Copies the key ID obtained by CreateApplicationKeyOnThingWorx into the payload; this
            // is the only field the method alters.
            thingWorxDeviceRegInfo.app_key = this._thingWorxKeyInfo.KeyId;

            // Serialize Device Registration Info of object to json format
            var jsonData = JsonConvert.SerializeObject(thingWorxDeviceRegInfo, Formatting.Indented);
            request.AddParameter("application/json", jsonData, ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);
            String content = response.Content;
            Console.WriteLine("Response: {0}", content);

        }
      

       
        /// <summary>
        /// Only stores its arguments and returns 0; the UUID is taken from remoteControlInfo.uuid
        /// and later names the application key. It must run before RegisterDevice.
        /// </summary>
        public int SetRegistrationParameters(String serverUrl, String deviceIpv6Address, String deviceAccessToken,
            RemoteControlCS remoteControlInfo)
        {
            int returnValue = 0;

            this._serverUrl = serverUrl;
            this._deviceIpv6Address = deviceIpv6Address;
            this._deviceUuid = remoteControlInfo.uuid;
            this._deviceAccessToken = deviceAccessToken;

            return returnValue;
        }


        /// <summary>
        /// Stores the object whose serverLoginUserName and serverLoginPassword supply the
        /// basic-auth credentials for key creation; returns 0.
        /// </summary>
        public int SetThingWorxCSParameters(ThingWorxCSInfo thingWorxCSInfo)
        {
            int returnValue = 0;

            this._thingWorxCsInfo = thingWorxCSInfo;

            return returnValue;
        }

        /// <summary>
        /// A folder that already exists is left as is; any exception is caught and written to the
        /// console, so callers receive no failure signal.
        /// </summary>
        void CreateDirectoryForCertificate(String folderPath)
        {
            try
            {
                // Determine whether the directory exists.
                if (Directory.Exists(folderPath))
                {
                    Console.WriteLine("That path exists already.");
                    return;
                }

                // Try to create the directory.
                Directory.CreateDirectory(folderPath);
                Console.WriteLine("The directory was created successfully at {0}.", Directory.GetCreationTime(folderPath));
            }
            catch (Exception e)
            {
                Console.WriteLine("The process failed: {0}", e.ToString());
            }
        }
        
        /// <summary>
        /// Makes two POSTs on one basic-authenticated client. The first calls CreateApplicationKey
        /// with the device UUID as key name and the login user as owner. The second calls GetKeyID
        /// on that same name to learn the generated ID. It stores the UUID and ID in
        /// _thingWorxKeyInfo and returns 0.
        /// </summary>
        int CreateApplicationKeyOnThingWorx()
        {
            int returnValue = 0;
            string keyId = string.Empty;

            String username = String.Empty;
            String pw = String.Empty;

            ThingWorxKeyInfo keyInfo = new ThingWorxKeyInfo();
            ThingWorxKeyResponse thingWorxKeyResp = new ThingWorxKeyResponse();

            
            Console.WriteLine("ThingWorxRegistration: Enter CreateApplicationKeyOnThingWorx");
            Console.WriteLine("ThingWorxRegistration: arguments = {0}", keyId);

            username = this._thingWorxCsInfo.serverLoginUserName;
            pw = this._thingWorxCsInfo.serverLoginPassword;

           
            RestClient client = new RestClient(this._serverUrl);
            client.Authenticator = new HttpBasicAuthenticator(username, pw);

            var request = new RestRequest("Thingworx/Resources/EntityServices/Services/CreateApplicationKey", Method.POST);

            request.RequestFormat = DataFormat.Json;
            request.AddQueryParameter("description", "Selmeria CG Application Key");
            request.AddQueryParameter("name", this._deviceUuid);
            request.AddQueryParameter("user", username);
            request.AddQueryParameter("whitelist", "");
            request.AddHeader("Content-Type", "application/json");

            IRestResponse response = client.Execute(request);

           String content = response.Content;
            // Only the status code of the creation call is logged; its body is not parsed.
            Console.WriteLine("Response: {0}", response.StatusCode);


            // Get id of the key which is then used to set the key on CG device to facilitate connection
            string query = string.Empty;
            
            // Service is generic; can get key/id/thumbprint for any key on ThingWorx server
            query = String.Format("Thingworx/ApplicationKeys/{0}/Services/GetKeyID", this._deviceUuid);
            // The path embeds the UUID used as the key name above, so this asks for the ID of the
            // key just created.
            var keyIdRequest = new RestRequest(query, Method.POST);

            keyIdRequest.RequestFormat = DataFormat.Json;
            keyIdRequest.AddHeader("Content-Type", "application/json");

            response = client.Execute(keyIdRequest);
            content = response.Content;

            thingWorxKeyResp = JsonConvert.DeserializeObject<ThingWorxKeyResponse>(content);
            Console.WriteLine("KeyId received for key: {0}", this._deviceUuid);

            keyInfo.KeyName = this._deviceUuid;
            // Takes the first row of the GetKeyID result; an empty rows array throws here instead
            // of producing a key.
            keyInfo.KeyId = thingWorxKeyResp.rows[0].KeyID;
            this._thingWorxKeyInfo = keyInfo;
            return returnValue;
        }

        int CreateThingOnThingWorx()
        {
            int retVal = 0;

            return retVal;
        }
        
        /// <summary>
        /// Fills a RemoteControlCG that points at _serverUrl over mqtt, with the key ID as psk. It
        /// then sends a PUT to the device's api/v1/system/remotecontrol endpoint with the bearer
        /// token, logs the reply and returns 0.
        /// </summary>
        int ApplyKeyToDevice()
        {
            RemoteControlCG remoteControlInfo = new RemoteControlCG();

            ThingWorxKeyInfo keyInfo = this._thingWorxKeyInfo;

            remoteControlInfo.enable = true;
            remoteControlInfo.deviceUUID = this._deviceUuid;
            remoteControlInfo.keepalive = 55;
            remoteControlInfo.remoteHost = this._serverUrl;
            remoteControlInfo.remotePort = 8080;
            remoteControlInfo.remoteProtocol = "mqtt";
            remoteControlInfo.psk = keyInfo.KeyId;

            String content = string.Empty;

            RestClient client = new RestClient(DeviceManager.GetDeviceUrl(_deviceIpv6Address));

            var request = new RestRequest("api/v1/system/remotecontrol", Method.PUT);

            request.RequestFormat = DataFormat.Json;

            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Authorization", "Bearer " + this._deviceAccessToken);

            IRestResponse response = client.Execute(request);

            content = response.Content;
            Console.WriteLine("Response: {0}", content);

            return 0;
        }
    }
}

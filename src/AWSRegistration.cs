/*
 * Registers a device with AWS IoT in two halves: it runs the AWS CLI as child processes, then
 * uploads the resulting certificate files and settings to the device through its REST API. The
 * setter methods fill the instance fields, and RegisterDevice needs them before it runs. It works
 * through its steps in a fixed order and stops at the first one that does not return 0. The create
 * steps parse the CLI's JSON replies into _awsThingInfo and _awsKeyInfo, which the attach steps
 * read. Certificate files written under C:\AWSCertificate\<uuid> are read back by the upload step.
 */
using System;
using System.Text.RegularExpressions;

using RestSharp;
using System.Net;

namespace IIoTEnablement
{
    /// <summary>
    /// One instance carries the state of one registration, from the setter calls through
    /// RegisterDevice.
    /// </summary>
    public class AWSRegistration : IRegistration
    {
        /// <summary>
        /// Stored by SetRegistrationParameters. Only its uuid is read, and that happens in that
        /// method.
        /// </summary>
        private RemoteControlCS _remoteControlInfo;
        /// <summary>
        /// Null until CreateThingOnAWS succeeds.
        /// </summary>
        private AWSThingInfo _awsThingInfo;
        /// <summary>
        /// Null until CreateCertificateOnAWS succeeds.
        /// </summary>
        private AWSKeyInfo _awsKeyInfo;
        private Logger _logger;

        /// <summary>
        /// Sent to the device as targethost, the host its MQTT client connects to.
        /// </summary>
        private string _serverUrl = string.Empty;
        private string _deviceIpv6Address = string.Empty;
        /// <summary>
        /// Sent as a Bearer token on the upload request to the device.
        /// </summary>
        private string _deviceAccessToken = string.Empty;
        /// <summary>
        /// Used as the AWS thing name, the certificate folder name, the MQTT client id and part of
        /// the default topic.
        /// </summary>
        private string _deviceUuid = string.Empty;
        /// <summary>
        /// An empty value makes the upload step use the default shadow update topic.
        /// </summary>
        private string _deviceTopic = string.Empty;
        private string _rootCAFilePath = string.Empty;
        private string _policyArn = string.Empty;

        /// <summary>
        /// Milliseconds each CLI step waits for the process to exit before counting the step as
        /// failed.
        /// </summary>
        private int _programTimeout = 10000; //10 seconds

        /// <summary>
        /// The values are separate bits, so several can be combined. For example, PFXFilePathBad |
        /// PasswordMissing is 0x0C.
        /// </summary>
        [Flags]
        private enum ExitCodes : int
        {
            Success = 0,
            SignToolNotInPath = 0x01,
            AssemblyDirectoryBad = 0x02,
            PFXFilePathBad = 0x04,
            PasswordMissing = 0x08,
            SignFailed = 0x10,
            UnknownError = 0x20
        };

        /// <summary>
        /// Only the logger is created here; every string field stays empty until a setter runs.
        /// </summary>
        public AWSRegistration()
        {
            _logger = new Logger();
        }

        /// <summary>
        /// Register device to the server
        /// </summary>
        public int RegisterDevice()
        {
            // The CLI path is checked first, so a missing CLI fails with -1 before any cloud call
            // is made.
            int result = 0;

            // Check AWSCLI existing or not
            if (System.IO.File.Exists(@"C:\Program Files\Amazon\AWSCLI\AWS.exe"))
            {
                _logger.LogEvent("[Info]:Check AWS.exe...OK");
            }
            else
            {
                result = -1;
                _logger.LogEvent("[Error]:Check AWS.exe...Fail");
                return result;
            }

            // The order matters: the thing and the certificate must exist before they can be
            // linked, and the policy attaches to that certificate. Steps that already succeeded
            // are not undone when a later one fails.
            result = CreateThingOnAWS();
            if (result == 0)
            {
                _logger.LogEvent("[Info]:Create thing on AWS...OK");
            }
            else
            {
                _logger.LogEvent("[Error]:Create thing on AWS...Fail");
                return result;
            }

            // Writes the PEM files that ApplyCertificateToDevice uploads afterwards.
            result = CreateCertificateOnAWS();
            if (result == 0)
            {
                _logger.LogEvent("[Info]:Create certificate on AWS...OK");
            }
            else
            {
                _logger.LogEvent("[Error]:Create certificate on AWS...Fail");
                return result;
            }

            result = AttachCertificateToThing();
            if (result == 0)
            {
                _logger.LogEvent("[Info]:Attach certificate to thing...OK");
            }
            else
            {
                _logger.LogEvent("[Error]:Attach certificate to thing...Fail");
                return result;
            }

            result = AttachPolicyToCertificate();
            if (result == 0)
            {
                _logger.LogEvent("[Info]:Attach policy to certificate...OK");
            }
            else
            {
                _logger.LogEvent("[Error]:Attach policy to certificate...Fail");
                return result;
            }

            result = ApplyCertificateToDevice();
            if (result == 0)
            {
                _logger.LogEvent("[Info]:Apply certificate to device...OK");
            }
            else
            {
                _logger.LogEvent("[Error]:Apply certificate to device...Fail");
                return result;
            }

            // Every step returned 0 to get here, so this is 0.
            return result;
        }

        // Apply new created certificate to the device
        private int ApplyCertificateToDevice()
        {
            int result = 0;

            // This setting is process-wide and affects every later ServicePointManager-based
            // connection in the process, not just this request.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // The base URL comes from DeviceManager, built from the device's IPv6 address.
            var restClient = new RestClient(DeviceManager.GetDeviceUrl(_deviceIpv6Address));
            var certificatefolder = string.Format("C:\\AWSCertificate\\{0}", _deviceUuid);
            var rootcafilepath = string.Empty;
            var certificatefilepath = string.Empty;
            var privatekeyfilepath = string.Empty;

            // Multipart PUT to the device's upload helper for the /modbusawsiot resource. The
            // files and the JSON settings travel together in this one request.
            RestRequest request = new RestRequest("api/v1/helper/upload?resource=/modbusawsiot", Method.PUT);
            request.RequestFormat = DataFormat.Json;
            request.AddHeader("Content-Type", "multipart/form-data");
            request.AddHeader("Authorization", "Bearer " + _deviceAccessToken);

            rootcafilepath = _rootCAFilePath;
            // These paths must match the ones CreateCertificateOnAWS writes, case included.
            certificatefilepath = string.Format("{0}\\certificate.pem", certificatefolder);
            privatekeyfilepath = string.Format("{0}\\privateKey.pem", certificatefolder);

            // These form-field names match the values set in the JSON below. That is how the
            // device ties each uploaded file to its role.
            request.AddFile("rootcafilename", rootcafilepath);
            request.AddFile("certificatefilename", certificatefilepath);
            request.AddFile("privatekeyfilename", privatekeyfilepath);

            // Unless SetAWSRegistrationParameters set a topic: for example, uuid abc gives
            // $aws/things/abc/shadow/update.
            string topic = string.IsNullOrEmpty(_deviceTopic) ? System.String.Format("$aws/things/{0}/shadow/update", _deviceUuid) : _deviceTopic;
            // 8883 is the standard port for MQTT over TLS. The device uuid is used as the thing
            // name, the client id and, unless a topic was set, in the topic.
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(new AWSDeviceRegistrationInfo { enable = true, sentbychange = false, payloadtype = "2", mythingname = _deviceUuid, rootcafilename = "rootcafilename", certificatefilename = "certificatefilename", privatekeyfilename = "privatekeyfilename", port = "8883", clientid = _deviceUuid, topic = topic, targethost = _serverUrl }, Newtonsoft.Json.Formatting.Indented);
            // The serialized settings travel as the jsonData form field next to the three files.
            request.AddParameter("jsonData", json);

            IRestResponse response = restClient.Execute(request);
            var content = response.Content;
            Console.WriteLine("Response: {0}", content);

            // Only 200 counts as success. Any other status, such as 204 or 401, gives -1.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                result = 0;
            }
            else
            {
                result = -1;
            }

            return result;
        }

        // Quote a value so it is passed to the AWS CLI as a single argument
        private static string QuoteArgument(string value)
        {
            // Applies Windows command-line quoting. Backslashes that precede a quote are doubled
            // and the quote is escaped. Trailing backslashes are doubled so they do not escape the
            // closing quote. For example, a"b becomes "a\"b", and C:\dir\ becomes "C:\dir\\".
            if (string.IsNullOrEmpty(value))
            {
                // Null or empty still yields a quoted empty argument, so the option keeps a value
                // and later arguments do not shift.
                return "\"\"";
            }

            string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }

        // Attach certificate to thing created by ourself
        private int AttachCertificateToThing()
        {
            // Needs _awsThingInfo and _awsKeyInfo from the two create steps. Returns 0 when the
            // CLI exits with code 0 within _programTimeout, otherwise -1.
            int result = 0;
            string pathName = string.Empty;
            string arguments = string.Empty;

            pathName = @"C:\Program Files\Amazon\AWSCLI\AWS.exe";
            // Reads both reply objects. If the create steps have not succeeded, those fields are
            // null and this line throws NullReferenceException.
            arguments = string.Format("iot attach-thing-principal --thing-name {0} --principal {1}", QuoteArgument(_awsThingInfo.thingName), QuoteArgument(_awsKeyInfo.certificateArn));

            Console.WriteLine("AWSRegistration: Enter AttachCertificateToThing");
            Console.WriteLine("AWSRegistration: arguments = {0}", arguments);

            System.Diagnostics.Process process = new System.Diagnostics.Process();
            process.StartInfo.FileName = pathName;
            process.StartInfo.Arguments = arguments;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.CreateNoWindow = true;
            process.Start();

            // A false result from WaitForExit means the timeout passed. The step then returns -1
            // without stopping the CLI process.
            if (process.WaitForExit(_programTimeout) && process.ExitCode == 0)
            {
                result = 0;
            }
            else
            {
                result = -1;
            }

            return result;
        }

        // Attach policy to certificate of the thing
        private int AttachPolicyToCertificate()
        {
            // Needs _awsKeyInfo from CreateCertificateOnAWS. Returns 0 when the CLI exits with
            // code 0 within _programTimeout, otherwise -1.
            int result = 0;
            string pathName = string.Empty;
            string arguments = string.Empty;

            // Unlike the other CLI steps, this one writes to the logger instead of the console.
            _logger.LogEvent("[Info]:Enter AttachPolicyToCertificate");

            pathName = @"C:\Program Files\Amazon\AWSCLI\AWS.exe";
            // The policy name comes from SetAWSPolicyArn. If that was never called, the CLI
            // receives "" as the name and the exit code decides the result.
            arguments = string.Format("iot attach-principal-policy --principal {0} --policy-name {1}", QuoteArgument(_awsKeyInfo.certificateArn), QuoteArgument(_policyArn));
            _logger.LogEvent(arguments);

            System.Diagnostics.Process process = new System.Diagnostics.Process();
            process.StartInfo.FileName = pathName;
            process.StartInfo.Arguments = arguments;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.CreateNoWindow = true;
            process.Start();
            if (process.WaitForExit(_programTimeout) && process.ExitCode == 0)
            {
                result = 0;
            }
            else
            {
                result = -1;
            }

            return result;
        }

        // Create the specified folder to store the created certificate if this folder is not existed
        private void CreateDirectoryForCertificate(string folderPath)
        {
            // Directory.CreateDirectory also creates missing parent folders such as
            // C:\AWSCertificate. Exceptions are caught and only printed, so the caller gets no
            // sign of failure.
            try
            {
                // Determine whether the directory exists.
                if (System.IO.Directory.Exists(folderPath))
                {
                    Console.WriteLine("That path exists already.");
                    return;
                }

                // Try to create the directory.
                System.IO.Directory.CreateDirectory(folderPath);
                Console.WriteLine("The directory was created successfully at {0}.", System.IO.Directory.GetCreationTime(folderPath));
            }
            catch (Exception e)
            {
                Console.WriteLine("The process failed: {0}", e.ToString());
            }
        }
        // Create certificate on AWS cloud portal
        private int CreateCertificateOnAWS()
        {
            // On success, stores the CLI's JSON reply in _awsKeyInfo; on timeout or a failing exit
            // code, returns -1 and leaves it unchanged.
            int result = 0;
            string pathName = string.Empty;
            string arguments = string.Empty;
            string pathCertificate = string.Empty;
            string pathPublicKey = string.Empty;
            string pathPrivateKey = string.Empty;
            AWSKeyInfo awsKeyInfo = new AWSKeyInfo();
            string folderPath = string.Empty;

            // One folder per device. For example, uuid abc gives
            // C:\AWSCertificate\abc\certificate.pem, the same path ApplyCertificateToDevice
            // builds.
            folderPath = string.Format("C:\\AWSCertificate\\{0}", _deviceUuid);
            CreateDirectoryForCertificate(folderPath);

            pathCertificate = string.Format("{0}\\certificate.pem", folderPath);
            pathPublicKey = string.Format("{0}\\publicKey.pem", folderPath);
            pathPrivateKey = string.Format("{0}\\privateKey.pem", folderPath);
            pathName = @"C:\Program Files\Amazon\AWSCLI\AWS.exe";
            // --set-as-active makes the certificate usable right away. The CLI writes the three
            // PEM files itself and prints a JSON reply carrying certificateArn, certificatePem,
            // keyPair and certificateId.
            arguments = string.Format("iot create-keys-and-certificate --set-as-active --certificate-pem-outfile {0} --public-key-outfile {1} --private-key-outfile {2}", QuoteArgument(pathCertificate), QuoteArgument(pathPublicKey), QuoteArgument(pathPrivateKey));

            Console.WriteLine("AWSRegistration: Enter CreateCertificateOnAWS");
            Console.WriteLine("AWSRegistration: arguments = {0}", arguments);

            System.Diagnostics.Process process = new System.Diagnostics.Process();
            process.StartInfo.FileName = pathName;
            process.StartInfo.Arguments = arguments;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.CreateNoWindow = true;
            process.Start();
            // Standard output is read while the CLI runs, so a reply larger than the pipe buffer
            // does not block it.
            var outputReader = process.StandardOutput.ReadToEndAsync();
            if (process.WaitForExit(_programTimeout) && process.ExitCode == 0)
            {
                // Result blocks until the asynchronous read has collected the whole output, which
                // is complete once the process has exited.
                string output = outputReader.Result;
                Console.WriteLine("output:{0}", output);
                // The JSON keys are matched to AWSKeyInfo's properties, and the nested keyPair
                // object fills KeyPair.
                awsKeyInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<AWSKeyInfo>(output);
                Console.WriteLine("awsKeyInfo.thingArn = {0}", awsKeyInfo.certificateArn);
                Console.WriteLine("awsKeyInfo.thingName = {0}", awsKeyInfo.certificateId);

                _awsKeyInfo = awsKeyInfo;
                result = 0;
            }
            else
            {
                result = -1;
            }

            return result;
        }

        // Create a thing(device) without a certificate attached on AWS cloud portal
        private int CreateThingOnAWS()
        {
            // Creates the thing named after the device uuid. The CLI's JSON reply gives thingName
            // and thingArn.
            AWSThingInfo awsThingInfo = new AWSThingInfo();
            int result = 0;
            string pathName = string.Empty;
            string arguments = string.Empty;

            // Create the AWS thing
            pathName = @"C:\Program Files\Amazon\AWSCLI\AWS.exe";
            arguments = string.Format("iot create-thing --thing-name {0} ", QuoteArgument(_deviceUuid));

            Console.WriteLine("AWSRegistration: Enter CreateThingOnAWS (device uuid = {0})", _deviceUuid);
            Console.WriteLine("AWSRegistration: arguments = {0}", arguments);

            System.Diagnostics.Process process = new System.Diagnostics.Process();
            process.StartInfo.FileName = pathName;
            process.StartInfo.Arguments = arguments;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.CreateNoWindow = true;
            process.Start();
            // Output is read while the process runs, as in CreateCertificateOnAWS.
            var outputReader = process.StandardOutput.ReadToEndAsync();
            if (process.WaitForExit(_programTimeout) && process.ExitCode == 0)
            {
                string output = outputReader.Result;
                Console.WriteLine("output:{0}", output);
                awsThingInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<AWSThingInfo>(output);
                Console.WriteLine("awsThingInfo.thingArn = {0}", awsThingInfo.thingArn);
                Console.WriteLine("awsThingInfo.thingName = {0}", awsThingInfo.thingName);

                // Kept for AttachCertificateToThing, which passes thingName to the CLI.
                _awsThingInfo = awsThingInfo;
                result = 0;
            }
            else
            {
                result = -1;
            }

            return result;
        }

        /// <summary>
        /// Setup devices registration parameters
        /// </summary>
        public int SetRegistrationParameters(string serverUrl, string deviceIpv6Address, string deviceAccessToken, RemoteControlCS remoteControlInfo)
        {
            // Call this before RegisterDevice. remoteControlInfo must not be null because its uuid
            // is read here. The method always returns 0.
            int result = 0;

            _serverUrl = serverUrl;
            _remoteControlInfo = remoteControlInfo;
            _deviceIpv6Address = deviceIpv6Address;
            _deviceUuid = remoteControlInfo.uuid;
            _deviceAccessToken = deviceAccessToken;

            return result;
        }
        /// <summary>
        /// The file at this path is uploaded to the device as the root CA. It always returns 0.
        /// </summary>
        public int SetAWSRootCAFilePath(string filePath)
        {
            int result = 0;

            _rootCAFilePath = filePath;

            return result;
        }
        /// <summary>
        /// Null or empty keeps the default $aws/things/&lt;uuid&gt;/shadow/update topic. It always
        /// returns 0.
        /// </summary>
        public int SetAWSRegistrationParameters(string deviceTopic)
        {
            int result = 0;

            _deviceTopic = deviceTopic;

            return result;
        }
        /// <summary>
        /// The value is passed to the CLI as --policy-name. It always returns 0.
        /// </summary>
        public int SetAWSPolicyArn(string policyArn)
        {
            int result = 0;

            _policyArn = policyArn;

            return result;
        }
        /// <summary>
        /// Nested data holder for device registration settings; it holds no logic.
        /// </summary>
        public class DeviceRegistrationParams
        {
            public bool Enable { get; set; }
            public string DeviceUUID { get; set; }
            public int KeepAlive { get; set; }
            public string RemoteHost { get; set; }
            public int RemotePort { get; set; }
            public string RemoteProtocol { get; set; }
            public string DeviceKey { get; set; }
        }
    }
}

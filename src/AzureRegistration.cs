/*
 * Registers a device with Azure by running the RegisterDeviceToAzure.exe helper.
 * SetRegistrationParameters stores the server URL, IPv6 address and access token in fields, and
 * RegisterDevice reads them later, so it must be called first. Before that, each field is an empty
 * string and goes to the helper as an empty quoted argument. RegisterDevice quotes each value,
 * runs the helper without a window, waits for it, and returns its exit code.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO;
using Microsoft.Azure.Devices;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Auth;

namespace IIoTEnablement
{
    public class AzureRegistration : IRegistration
    {
        string _serverUrl = string.Empty;
        string _deviceIpv6Address = string.Empty;
        string _deviceAccessToken = string.Empty;
        RemoteControlCS _remoteControlInfo;
        Logger _logger;

        public AzureRegistration()
        {
            _logger = new Logger();
        }
        /// <summary>
        /// The helper is looked up in the current working directory, not necessarily the
        /// executable's folder. If that directory changes, Start cannot find the file and throws.
        /// </summary>
        public int RegisterDevice()
        {
            string deviceUUID = GenerateUUID();
            Console.WriteLine("Device ID: {0}", deviceUUID);
            Process process = new Process();
            process.StartInfo.FileName = string.Format("{0}\\{1}", Directory.GetCurrentDirectory(), "RegisterDeviceToAzure.exe");
            process.StartInfo.Arguments = string.Format("{0} {1} {2}", QuoteArgument(_serverUrl), QuoteArgument(_deviceAccessToken), QuoteArgument(_deviceIpv6Address));
            process.StartInfo.UseShellExecute = false;
            // Output is redirected and read to its end before the wait, so a helper that writes
            // more than the pipe buffer holds does not block.
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.CreateNoWindow = true;
            process.Start();
            process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            int exitCode = process.ExitCode;
            process.Dispose();
            // Both branches return the helper's own exit code; only the logged message differs.
            if (exitCode.Equals(0))
            {
                _logger.LogEvent("[Info]:Azure registration...OK");
                return exitCode;
            }
            else
            {
                _logger.LogEvent("[Error]:Azure registration...Fail");
                return exitCode;
            }
        }
        /// <summary>
        /// Stores the values for a later RegisterDevice call and always returns 0. Nothing is
        /// checked here, so a null value reaches QuoteArgument, which turns it into an empty quoted
        /// argument.
        /// </summary>
        public int SetRegistrationParameters(string serverUrl, string deviceIpv6Address, string deviceAccessToken, RemoteControlCS remoteControlInfo)
        {
            int retCode = 0;

            _serverUrl = serverUrl;
            _remoteControlInfo = remoteControlInfo;
            _deviceIpv6Address = deviceIpv6Address;
            _deviceAccessToken = deviceAccessToken;

            return retCode;
        }

        private int ApplyDeviceKey(string deviceKey)
        {
            int retCode = 0;
            return retCode;
        }
        private RegistryManager CreateRegistryManager(string iotHubConnectionString)
        {
            return RegistryManager.CreateFromConnectionString(iotHubConnectionString);
        }

        private string GenerateUUID()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Wraps a value in double quotes so Windows command-line parsing reads it as one argument.
        /// A run of backslashes is doubled plus one when a quote follows, kept as is before other
        /// characters, and doubled at the end because the closing quote follows. For example, a\"b
        /// becomes "a\\\"b", and C:\dir\ becomes "C:\dir\\".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (value == null)
            {
                value = string.Empty;
            }
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char ch in value)
            {
                // Backslashes are only counted here, since how many to write depends on the
                // character that follows them.
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (ch == '"')
                {
                    sb.Append('\\', backslashes * 2 + 1);
                    sb.Append('"');
                }
                else
                {
                    sb.Append('\\', backslashes);
                    sb.Append(ch);
                }
                backslashes = 0;
            }
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }
    }
}

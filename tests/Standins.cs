/*
 * Locates the services the tests use through environment variables and reads what they hold. The
 * gateway is read over HTTPS on ::1 with a bearer token, the CS device list with its API token,
 * ThingWorx key ids with basic authentication, and AWS through the aws command line. Every read
 * asserts success, apart from a 404 the caller allows, so a failed lookup fails the calling test
 * rather than returning data.
 */
using System;
using System.Diagnostics;
using System.Net;
using Newtonsoft.Json.Linq;
using RestSharp;
using RestSharp.Authenticators;

namespace IIoTEnablement.Tests
{
    /// <summary>
    /// The stand-ins that stubs/standins.sh starts, found through the environment it sets, and
    /// what they hold.
    /// </summary>
    static class Standins
    {
        static Standins()
        {
            // As a caller whose SecuritySetting.ignoreSSLCertificateError is 1: the gateway's
            // certificate is self-signed.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
        }

        public static string Get(string name)
        {
            // Throwing here makes a run outside the script fail at its first lookup, naming the
            // variable.
            return Environment.GetEnvironmentVariable(name) ?? throw new InvalidOperationException(name + " is not set: run the tests through stubs/standins.sh run");
        }

        public static string GatewayAddress { get { return Get("GATEWAY_ADDRESS"); } }

        public static string CSHost { get { return "127.0.0.1:" + Get("CS_PORT"); } }

        public static RemoteControlCS NewDevice()
        {
            var random = new Random();
            // Only the last three octets are random, each printed as two hex digits, e.g.
            // 00:11:22:0a:ff:03. Tests find their device by this mac, so it must differ between
            // runs; there are 16,777,216 possible values.
            return new RemoteControlCS { uuid = Guid.NewGuid().ToString(), mac = string.Format("00:11:22:{0:x2}:{1:x2}:{2:x2}", random.Next(256), random.Next(256), random.Next(256)) };
        }

        /// <summary>
        /// What the gateway holds at resource; null where it holds nothing and orNothing is set.
        /// </summary>
        public static JToken Gateway(string resource, bool orNothing = false)
        {
            var request = new RestRequest(resource, Method.GET);
            request.AddHeader("Authorization", "Bearer " + Get("GATEWAY_TOKEN"));
            // The gateway is reached at the IPv6 loopback, in brackets, with its port.
            return Read(new RestClient("https://[::1]:" + Get("GATEWAY_PORT")), request, orNothing);
        }

        public static JToken CSDevices()
        {
            var request = new RestRequest("api/v1/devices", Method.GET);
            request.AddHeader("mx-api-token", Get("CS_TOKEN"));
            return Read(new RestClient("http://" + CSHost), request);
        }

        public static JToken ThingWorxKeyId(string keyName)
        {
            var client = new RestClient("http://127.0.0.1:" + Get("TWX_PORT"));
            client.Authenticator = new HttpBasicAuthenticator(Get("TWX_USER"), Get("TWX_PASSWORD"));
            // GetKeyID is a POST service call, addressed by the key's name.
            return Read(client, new RestRequest(string.Format("Thingworx/ApplicationKeys/{0}/Services/GetKeyID", keyName), Method.POST));
        }

        public static JToken Aws(string arguments)
        {
            // The endpoint override and JSON output come before the subcommand, so every call goes
            // to AWS_ENDPOINT_URL and returns parseable output.
            var process = Process.Start(new ProcessStartInfo("aws", string.Format("--endpoint-url {0} --output json {1}", Get("AWS_ENDPOINT_URL"), arguments)) { UseShellExecute = false, RedirectStandardOutput = true });
            // Standard output is read to the end before WaitForExit; waiting first could block
            // once the output fills the pipe.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // A non-zero CLI exit fails the test at once, before any parsing.
            Xunit.Assert.Equal(0, process.ExitCode);
            return JToken.Parse(output);
        }

        static JToken Read(RestClient client, RestRequest request, bool orNothing = false)
        {
            IRestResponse response = client.Execute(request);
            // A 404 becomes null only when the caller asked for it; any other status except 200
            // fails the assert.
            if (orNothing && response.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
            Xunit.Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JToken.Parse(response.Content);
        }
    }
}

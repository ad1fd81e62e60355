/*
 * Checks Setting's getter and setter pairs for the general, network, security and registration
 * sections of Setting.ini. Values saved into an empty directory must read back equal, the shipped
 * file must parse through every getter, and saving a value twice must rewrite only its own line.
 * Each test first changes the current directory, because that is where Setting finds the file.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace IIoTEnablement.Tests
{
    public class SettingTests
    {
        /// <summary>
        /// Fields rather than properties, because C# cannot pass a property by ref to the getters.
        /// </summary>
        class Settings
        {
            public GeneralSetting General = new GeneralSetting();
            public BasicNetworkSetting Network;
            public SecuritySetting Security;
            public RegistrationSetting Registration;
        }

        static Settings ReadAll()
        {
            var read = new Settings();
            Setting.GetGeneralSetting(ref read.General);
            Setting.GetBasicNetworkSetting(ref read.Network);
            Setting.GetSecuritySetting(ref read.Security);
            Setting.GetRegistrationSetting(ref read.Registration);
            return read;
        }

        [Fact]
        public void EachSettingReadsBackAsItWasSaved()
        {
            // A new empty directory, so the setters must create Setting.ini from nothing.
            Directory.SetCurrentDirectory(TestDirectory.Create());
            var general = new GeneralSetting { requestTimeout = 45 };
            // Every enable flag is set and every field gets a non-default value, so any field lost
            // on the round trip shows up. 25.5 and 121.25 are exact in binary, so they survive
            // text and compare equal.
            var network = new BasicNetworkSetting { ipAddressEnable = 1, startIPAddress = "192.168.1.10", step = 2, netmaskEnable = 1, netmask = "255.255.255.0", gatewayEnable = 1, gateway = "192.168.1.1", subnetEnable = 1, subnet = "192.168.1.0", dns1Enable = 1, dns1 = "8.8.8.8", dns2Enable = 1, dns2 = "8.8.4.4", gpsEnable = 1, latitude = 25.5, longtitude = 121.25 };
            var security = new SecuritySetting { ignoreSSLCertificateError = 1 };
            var registration = new RegistrationSetting { csHost = "cs.test", apiToken = "token", csBrokerHost = "broker.test", brokerPort = 1883, azureConnectionString = "HostName=hub.test;SharedAccessKey=a2V5", awsHost = "aws.test", awsRootKeyPath = "root.pem" };

            Setting.SetGeneralSetting(general);
            Setting.SetBasicNetworkSetting(network);
            Setting.SetSecuritySetting(security);
            Setting.SetRegistrationSetting(registration);
            var read = ReadAll();

            // General is compared only on requestTimeout; the other three sections are compared
            // whole.
            Assert.Equal(general.requestTimeout, read.General.requestTimeout);
            Assert.Equal(network, read.Network);
            Assert.Equal(security, read.Security);
            Assert.Equal(registration, read.Registration);
        }

        [Fact]
        public void TheShippedFileReadsWithEveryGet()
        {
            // The shipped Setting.ini sits beside the test binaries.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            var read = ReadAll();

            // Spot checks of two values the shipped file holds: step 1 and broker port 8883.
            Assert.Equal(1, read.Network.step);
            Assert.Equal(8883, read.Registration.brokerPort);
        }

        [Fact]
        public void SavingAgainReplacesTheValueAndKeepsTheOtherLines()
        {
            string directory = TestDirectory.Create();
            string file = Path.Combine(directory, "Setting.ini");
            // Working on a copy keeps the shipped file itself unchanged.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Setting.ini"), file);
            Directory.SetCurrentDirectory(directory);
            string[] shipped = File.ReadAllLines(file);

            Setting.SetGeneralSetting(new GeneralSetting { requestTimeout = 5 });
            // Saving twice shows that the second save replaces the first line rather than adding
            // another.
            Setting.SetGeneralSetting(new GeneralSetting { requestTimeout = 7 });

            string[] saved = File.ReadAllLines(file);
            Assert.Equal(shipped.Length, saved.Length);
            // Except is a set difference: the only new line is RequestTimeout=7, so the value 5
            // left no trace.
            Assert.Equal(new[] { "RequestTimeout=7" }, saved.Except(shipped));
            // Every other line keeps its content and order.
            Assert.Equal(shipped.Where(line => !line.StartsWith("RequestTimeout=")), saved.Where(line => !line.StartsWith("RequestTimeout=")));
        }
    }
}

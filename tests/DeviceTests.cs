/*
 * Checks that Device copies the model, UUID, MAC, DNS servers, group and tag out of a
 * DEVICECONFIG, and that setting IPAddress raises PropertyChanged. It also checks that a config
 * with fewer than two DNS servers leaves the missing ones null.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Xunit;

namespace IIoTEnablement.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void CopiesTheConfigAndAnnouncesIPAddressChanges()
        {
            var config = new DEVICECONFIG { DeviceStatus = 1 };
            config.DeviceInfo.ModelName = "CG-1";
            config.DeviceInfo.UUID = "uuid-1";
            config.NetworkSetting = new NETWORKSETTING { IPV4 = "10.0.0.5", MAC = "00:11:22:33:44:55", DNS = new List<string> { "10.0.0.1", "10.0.0.2" } };
            var device = new Device(config, "group", "tag");
            var heard = new List<string>();
            ((INotifyPropertyChanged)device).PropertyChanged += (sender, e) => heard.Add(e.PropertyName);

            // This is the only assignment after subscribing, so exactly one notification, for
            // IPAddress, is expected.
            device.IPAddress = "10.0.0.6";

            Assert.Equal(new[] { "CG-1", "uuid-1", "00:11:22:33:44:55", "10.0.0.1", "10.0.0.2", "group", "tag" },
                new[] { device.Model, device.UUID, device.MACAddress, device.DNS1, device.DNS2, device.GroupName, device.Tag });
            // ConnectionStatus carries over the config's DeviceStatus of 1.
            Assert.Equal(1, device.ConnectionStatus);
            Assert.Equal(new[] { "IPAddress" }, heard);
        }

        [Fact]
        public void TakesAConfigWithOneDNSServerOrNone()
        {
            var config = new DEVICECONFIG();
            config.NetworkSetting = new NETWORKSETTING { DNS = new List<string> { "10.0.0.1" } };
            var device = new Device(config, "group", "tag");
            Assert.Equal(new[] { "10.0.0.1", null }, new[] { device.DNS1, device.DNS2 });

            // A NETWORKSETTING built with no DNS entries must still construct a Device, with both
            // DNS values null.
            config.NetworkSetting = new NETWORKSETTING();
            device = new Device(config, "group", "tag");
            Assert.Equal(new string[] { null, null }, new[] { device.DNS1, device.DNS2 });
        }
    }
}

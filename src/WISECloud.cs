/*
 * Settings shapes for cloud connection and remote control. CSInfo holds a cloudServerSelection
 * number beside one settings object per cloud. RemoteControlCS is the value
 * AzureRegistration.SetRegistrationParameters stores. RemoteControlCG holds an enable flag, remote
 * host, port, protocol, keepalive and psk, and SsdpDevice holds a Location and ModelName.
 */
namespace IIoTEnablement
{
    public class CSInfo
    {
        public int cloudServerSelection { get; set; }
        public SelmeriaCSInfo selmeriaCsInfo { get; set; }
        public AzureCSInfo azureCsInfo { get; set; }
        public AWSCSInfo awsCsInfo { get; set; }
        public ThingWorxCSInfo thingWorxCsInfo { get; set; }
    }

    /// <summary>
    /// Identifies a device by uuid, mac and serialNumber, with display text, a description and a
    /// psk.
    /// </summary>
    public class RemoteControlCS
    {
        public string uuid { get; set; }
        public string description { get; set; }
        public string displayName { get; set; }
        public string mac { get; set; }
        public string psk { get; set; }
        public string serialNumber { get; set; }
    }

    public class RemoteControlCG
    {
        public bool enable { get; set; }
        public string deviceUUID { get; set; }
        public int keepalive { get; set; }
        public string remoteHost { get; set; }
        public int remotePort { get; set; }
        public string remoteProtocol { get; set; }
        public string psk { get; set; }
    }

    public class SsdpDevice
    {
        public string Location { get; set; }
        public string ModelName { get; set; }
    }
}

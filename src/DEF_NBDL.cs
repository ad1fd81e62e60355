/*
 * Plain data holders for the namespace: device configuration and identity, SSDP announcement
 * fields, bulk network, registration and security settings, and status enums. The structs carry no
 * logic, so every field holds its type's default (null strings, zero numbers) until a caller fills
 * it.
 */
namespace IIoTEnablement
{
    public struct DEVICECONFIG
    {
        public int Selected;
        public int DeviceStatus;
        public DEVICEINFO DeviceInfo;
        public NETWORKSETTING NetworkSetting;
    }

    public struct DEVICEINFO
    {
        public string ModelName;
        public string ModelNumber;
        public string FirmwareVersion;
        public string SerialNumber;
        public string UUID;
    }    

    public struct SSDPMessage
    {
        public string messageHeader;
        public string messageHost;
        public string messageCacheControl;
        public string messageLocation;
        public string messageServer;
        public string messageNTS;
        public string messageNT;
        public string messageUSN;
        public string messageURN;
    }

    /// <summary>
    /// Fail is the only negative value, in line with the non-negative-for-success convention of
    /// RegisterDevice; Busy is positive but is not a success.
    /// </summary>
    public enum OperationStatus
    {
        Success = 0,        
        Busy = 1,
        Fail = -1
    }

    /// <summary>
    /// Each optional value sits beside an int enable field rather than a bool, so values other than
    /// 0 and 1 can be stored and are left for consumers to interpret.
    /// </summary>
    public struct BasicNetworkSetting
    {
        public int ipAddressEnable;
        public string startIPAddress;
        public int step;
        public int netmaskEnable;
        public string netmask;
        public int gatewayEnable;
        public string gateway;
        public int subnetEnable;
        public string subnet;
        public int dns1Enable;
        public string dns1;
        public int dns2Enable;
        public string dns2;
        public int gpsEnable;
        public double latitude;
        public double longtitude;
    }   

    public struct RegistrationSetting {
        public string csHost;
        public string csBrokerHost;
        public int brokerPort;
        public string apiToken;
        public string azureConnectionString;
        public string awsHost;
        public string awsRootKeyPath;
    }

    public struct SecuritySetting
    {
        public int ignoreSSLCertificateError;
    }

    public enum ConnectionStatus
    {
        Locked = 0,
        UnLocked = 1,
        Busy = 2
    }

}

/*
 * Plain data holder for Azure device registration: an enable flag, connection details, and update
 * type and interval.
 */
namespace IIoTEnablement
{
    public class AzureDeviceRegistrationInfo
    {

        public bool enable { get; set; }

        public string connection_string { get; set; }

        public string transport_protocol { get; set; }

        public string update_type { get; set; }

        public int update_interval { get; set; }
    }
}

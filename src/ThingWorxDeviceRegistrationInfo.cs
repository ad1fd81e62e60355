/*
 * Property bag of device-side ThingWorx registration settings whose snake_case names serve as keys
 * under default Newtonsoft.Json serialization.
 */
using Newtonsoft.Json;
using System;

namespace IIoTEnablement
{
    public class ThingWorxDeviceRegistrationInfo
    {
        public Boolean enable { get; set; }
        public string server_addr { get; set; }
        public string app_key { get; set; }
        public string update_type { get; set; }
        public int update_interval { get; set; }

    }
}

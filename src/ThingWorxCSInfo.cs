/*
 * Holds a ThingWorx server URL and the login name and password as settable strings.
 */
using Newtonsoft.Json;


namespace IIoTEnablement
{
    public class ThingWorxCSInfo
    {
        // for ThingWorx CS 
        public string serverUrl { get; set; }
        public string serverLoginUserName { get; set; }
        public string serverLoginPassword { get; set; }
    }
}

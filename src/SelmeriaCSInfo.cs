using Newtonsoft.Json;

namespace IIoTEnablement
{

    /// <summary>
    /// Holds the server name, API token, broker host and port for a Selmeria CS.
    /// </summary>
    public class SelmeriaCSInfo
    {
        // for Selmeria CS  
        public string serverName { get; set; }
        public string apiToken { get; set; }
        public string csBrokerHost { get; set; }
        public int serverPort { get; set; }
    }
}

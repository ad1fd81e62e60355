/*
 * Pairs a network adapter's name with its IPv6 address.
 */
using System.Runtime.InteropServices.ComTypes;

namespace IIoTEnablement
{
    public class NetworkAdapterInfo
    {
        public string AdapterName { get; set; }
        public string IPv6Address { get; set; }
    }
}

/*
 * Two shapes for one network interface's settings: Ethernet with lower-case members, and the
 * NETWORKSETTING struct, whose member names match those the Device constructor reads. Ethernet has
 * a broadcast address that NETWORKSETTING lacks, and NETWORKSETTING has an IPv6 address that
 * Ethernet lacks.
 */
using System.Collections.Generic;

namespace IIoTEnablement
{
    public class Ethernet
    {
        public string broadcast { get; set; }
        public List<string> dns { get; set; }
        public bool enable { get; set; }
        public bool enableDhcp { get; set; }
        public string gateway { get; set; }
        public int id { get; set; }
        public string ip { get; set; }
        public string mac { get; set; }
        public string name { get; set; }
        public string netmask { get; set; }
        public bool status { get; set; }
        public string subnet { get; set; }
        public bool wan { get; set; }
    }
    /// <summary>
    /// As a struct it is copied on assignment, but DNS is a List reference, so every copy shares
    /// and can change the same list.
    /// </summary>
    public struct NETWORKSETTING
    {
        public int ID { get; set; }
        public bool WAN { get; set; }
        public string Name { get; set; }
        public string IPV4 { get; set;}
        public string IPV6 { get; set; }
        public string MAC { get; set; }
        public string Netmask { get; set; }
        public string Subnet { get; set; }
        public string Gateway { get; set; }
        public List<string> DNS {get; set;}
        public bool Status { get; set;}
        public bool Enable { get; set; }
        public bool EnableDHCP { get; set; }     
    }
}

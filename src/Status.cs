/*
 * Describes a device's status: uptime, version, hostname, CPU and memory figures, and a list of
 * Disk entries, each with its own Usage.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace IIoTEnablement
{
    /// <summary>
    /// total and free are typed object, so they accept whatever value is assigned, while used, like
    /// uptimeSec, must fit in an int.
    /// </summary>
    public class Usage
    {
        public object total { get; set; }
        public double percent { get; set; }
        public object free { get; set; }
        public int used { get; set; }
    }

    public class Disk
    {
        public string device { get; set; }
        public Usage usage { get; set; }
        public string mount { get; set; }
        public string name { get; set; }
    }

    public class DeviceStatus
    {
        public int uptimeSec { get; set; }
        public string version { get; set; }
        public List<Disk> disks { get; set; }
        public string hostname { get; set; }
        public double memoryUsage { get; set; }
        public double cpuUsage { get; set; }
        public int memory { get; set; }
    }
}

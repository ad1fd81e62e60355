/*
 * GPS wraps one GPSData holding lat and lng as doubles.
 */
namespace IIoTEnablement
{
    public class GPSData
    {
        public double lat { get; set; }
        public double lng { get; set; }  
    }
    public class GPS
    {
        public GPSData data { get; set; }    
    }
}

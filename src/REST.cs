/*
 * ConfigImport pairs a Url with Headers; ConfigExportRequest pairs a fieldname with a Url.
 */
namespace IIoTEnablement
{
    public class ConfigImport
    {
        public string Url { get; set; }
        public Headers Headers { get; set; }
    }
    public class ConfigExportRequest
    {
        public string fieldname { get; set; }
        public string Url { get; set; }
    }
}

/*
 * Carries a single downloadLink string for an exported configuration file.
 */
namespace IIoTEnablement
{
    public class ConfigFileExport
    {
        public string downloadLink { get; set; }
    }
}

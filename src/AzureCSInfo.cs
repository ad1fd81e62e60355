/*
 * Holds the connection string for the Azure cloud service.
 */
namespace IIoTEnablement
{
    public class AzureCSInfo
    {
        public string serverConnectionString { get; set; }
    }
}

/*
 * Groups a storage connection string with a container name and a file name.
 */
namespace IIoTEnablement
{
    public class AzureConnectionInfo
    {
        public string StorageConnectionString { get; set; }
        public string containerString { get; set; }
        public string fileName { get; set; }
    }
}

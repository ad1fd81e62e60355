// Stand-in for the Azure IoT Hub service SDK (Microsoft.Azure.Devices), which the package
// registry does not serve: only the member that AzureRegistration names.
namespace Microsoft.Azure.Devices
{
    public class RegistryManager
    {
        public static RegistryManager CreateFromConnectionString(string connectionString)
        {
            return new RegistryManager();
        }
    }
}

using System.Net.Sockets;

using Microsoft.Win32;

using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace IIoTEnablement
{
    public class Utils
    {
        /// <summary>
        /// Splits deviceCount across at most maxThreadNumber threads. Example: 10 devices and 4
        /// threads give 3 per thread and 10/3 rounded up = 4 threads. When deviceCount is an exact
        /// multiple, the result is exact: 8 and 4 give 2 each. maxThreadNumber must be nonzero. When
        /// deviceCount is 0, the first branch sets 0 per thread.
        /// </summary>
        public static void CalculateThreadNumber(int deviceCount, int maxThreadNumber, ref int enabledThreadNumber, ref int deviceNumberForEachThread)
        {
            if (deviceCount % maxThreadNumber == 0)
            {
                deviceNumberForEachThread = deviceCount / maxThreadNumber;
                enabledThreadNumber = maxThreadNumber;
                return;
            }

            if (deviceCount > maxThreadNumber)
            {
                deviceNumberForEachThread = deviceCount / maxThreadNumber + 1;
                // Rounds the thread count up so the remainder gets its own thread. Example: 10/3
                // rounded up gives 4 threads, and the last one handles 1 device; 9/3 gives 3.
                enabledThreadNumber = (deviceCount + deviceNumberForEachThread - 1) / deviceNumberForEachThread;
                return;
            }

            if (deviceCount < maxThreadNumber)
            {
                deviceNumberForEachThread = 1;
                enabledThreadNumber = deviceCount;
                return;
            }
        }

        /// <summary>
        /// The last chunk gets whatever remains. Example: 10 devices, index 9, 3 per thread gives 1
        /// device.
        /// </summary>
        public static void CalculateDeviceNumberForEachThread(int deviceCount, int deviceIndex, int deviceNumberForEachThread, ref int numberOfDevice)
        {
            if ((deviceIndex + deviceNumberForEachThread) > deviceCount)
            {
                numberOfDevice = deviceCount - deviceIndex;
                return;
            }
            else
                numberOfDevice = deviceNumberForEachThread;
        }
    }
}

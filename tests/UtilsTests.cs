/*
 * Checks that Utils spreads a device count over threads. CalculateThreadNumber gives the thread
 * count and the devices per thread. CalculateDeviceNumberForEachThread, given each thread's start
 * offset, gives that thread's share, and the shares must add up to every device.
 */
using Xunit;

// The library works in the process's current directory, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IIoTEnablement.Tests
{
    public class UtilsTests
    {
        /// <summary>
        /// 10 devices over 4 threads gives 3 each, with the last thread, at offset 9, getting 1. 8
        /// devices gives 2 each. 3 devices use only 3 threads of 1 each.
        /// </summary>
        [Theory]
        [InlineData(10, 4, 4, 3)]
        [InlineData(8, 4, 4, 2)]
        [InlineData(3, 4, 3, 1)]
        public void ThreadsShareTheDevicesWithTheRemainderOnTheLast(int deviceCount, int maxThreadNumber, int threads, int perThread)
        {
            int enabledThreadNumber = 0, deviceNumberForEachThread = 0, total = 0;
            Utils.CalculateThreadNumber(deviceCount, maxThreadNumber, ref enabledThreadNumber, ref deviceNumberForEachThread);

            Assert.Equal(threads, enabledThreadNumber);
            Assert.Equal(perThread, deviceNumberForEachThread);
            for (int thread = 0; thread < enabledThreadNumber; thread++)
            {
                int numberOfDevice = 0;
                // The offset is thread × per-thread count: 0, 3, 6, 9 for 10 devices.
                Utils.CalculateDeviceNumberForEachThread(deviceCount, thread * deviceNumberForEachThread, deviceNumberForEachThread, ref numberOfDevice);
                Assert.InRange(numberOfDevice, 1, deviceNumberForEachThread);
                total += numberOfDevice;
            }
            Assert.Equal(deviceCount, total);
        }
    }
}

/*
 * Creates a new, empty directory under the temp path, named with a 32-hex-digit GUID, so each call
 * gets its own.
 */
using System;
using System.IO;

namespace IIoTEnablement.Tests
{
    static class TestDirectory
    {
        public static string Create()
        {
            string directory = Path.Combine(Path.GetTempPath(), "iiot-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            return directory;
        }
    }
}

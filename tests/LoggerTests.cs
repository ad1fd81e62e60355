/*
 * Checks that Logger appends each formatted message as a line in a UTF-16 file. With no path
 * given, it writes under Log/yyyy/MM-dd/yyyy-MM-dd.txt in the current directory until SetLogPath
 * sends later events elsewhere.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace IIoTEnablement.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void WritesFormattedLinesToLogPathInUtf16()
        {
            string logPath = Path.Combine(TestDirectory.Create(), "events.txt");

            new Logger(logPath).LogEvent("[Info]:{0} of {1}", "step", 3);

            // Encoding.Unicode's preamble is the UTF-16 little-endian byte order mark, so the file
            // must begin with those two bytes.
            Assert.Equal(Encoding.Unicode.GetPreamble(), File.ReadAllBytes(logPath).Take(2));
            // EndsWith, because the logger writes something before the message, separated by a
            // space.
            Assert.EndsWith(" [Info]:step of 3" + Environment.NewLine, File.ReadAllText(logPath, Encoding.Unicode));
        }

        [Fact]
        public void WritesToTheDatedFileUntilSetLogPathMovesIt()
        {
            string directory = TestDirectory.Create();
            Directory.SetCurrentDirectory(directory);
            // Builds today's dated default path under the directory just made current.
            string datedFile = Path.Combine(directory, string.Format("Log/{0:yyyy}/{0:MM-dd}/{0:yyyy-MM-dd}.txt", DateTime.Now));
            string logPath = Path.Combine(directory, "moved.txt");
            var logger = new Logger();

            logger.LogEvent("first");
            logger.SetLogPath(logPath);
            logger.LogEvent("second");

            Assert.Contains("first", File.ReadAllText(datedFile, Encoding.Unicode));
            Assert.DoesNotContain("second", File.ReadAllText(datedFile, Encoding.Unicode));
            Assert.Contains("second", File.ReadAllText(logPath, Encoding.Unicode));
        }
    }
}

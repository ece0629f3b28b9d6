using System.Collections.Generic;
using System.Diagnostics;
using Xunit;

namespace ValraBex.Tests
{
    /// <summary>
    /// Each package as the IDE stand-in starts it, with its menu commands run from the command line.
    /// </summary>
    [Collection("IDE")]
    public class PackageTests
    {
        static string RunHost(string arguments)
        {
            TestHost.StartService();
            List<string> lines = new List<string>();
            Process host = TestHost.Run("IdeHost.exe", arguments + " --close-dialogs --exit", lines);
            Assert.True(host.WaitForExit(120000), "the IDE stand-in did not close");
            host.WaitForExit();
            lock (lines) return string.Join("\n", lines);
        }

        [Theory]
        [InlineData("CynoBex")]
        [InlineData("VSIX2022")]
        public void EnableDisableTwiceThroughTheMenuReachesTheAddin(string package)
        {
            string output = RunHost(package + " --exec EnableDisable --exec EnableDisable");
            Assert.Contains("package " + package + " initialised", output);
            int first = output.IndexOf("Tools > Enable/Disable: not checked"), second = output.IndexOf("Tools > Enable/Disable: checked");
            Assert.True(first >= 0 && second > first, output);
            Assert.Contains("OnBeginShutdown to 1 handler(s)", output);
        }

        [Fact]
        public void WithoutTheInstallFolderThePackageSaysSoAndLoadsNothing()
        {
            string output = RunHost("CynoBex --no-install-dir --exec EnableDisable");
            Assert.Contains("installation is broken", output);
            Assert.Contains("Enable/Disable: not registered", output);
        }
    }
}

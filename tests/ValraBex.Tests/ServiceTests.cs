using System;
using System.IO;
using System.Diagnostics;
using ValraBex;
using Xunit;

namespace ValraBex.Tests
{
    [Collection("IDE")]
    public class ServiceTests
    {
        [Fact]
        public void SendUpdateReachesTheServiceWithItsRules()
        {
            TestHost.NewDte();
            Settings.SetSolution("/solutions/" + Guid.NewGuid() + "/s.sln");
            Settings.CurrentSolutionSettings.exes.Add(new _ExeSettings { name = "first.exe" });
            Settings.CurrentSolutionSettings.exes.Add(new _ExeSettings { name = "second*.exe", childDebugging = ChildDebugging.NoDuplicates });
            Settings.CurrentSolutionSettings.exes.Add(new _ExeSettings { name = "grand.exe", childDebugging = ChildDebugging.Grandchildren });
            Settings.CurrentSolutionSettings.exes.Add(new _ExeSettings { name = "off.exe", enabled = false });
            int from = TestHost.ServiceLineCount;
            Settings.SendUpdate(false, false);

            string printed = TestHost.WaitForService(from, "exe second*.exe");
            Assert.Contains("Rules from process " + Process.GetCurrentProcess().Id + ": 2 exe(s), 0 debugged", printed);
            Assert.Contains("exe first.exe child debugging All", printed);
            Assert.Contains("exe second*.exe child debugging NoDuplicates", printed);
            Assert.DoesNotContain("grand.exe", printed);
            Assert.DoesNotContain("off.exe", printed);
        }

        [Fact]
        public void AFailedSendIsLoggedAndTheNextOneGoesThrough()
        {
            TestHost.NewDte();
            Settings.SetSolution("/solutions/" + Guid.NewGuid() + "/s.sln");
            Settings.CurrentSolutionSettings.exes.Add(new _ExeSettings { name = "again.exe" });
            string pipeDir = Environment.GetEnvironmentVariable("VALRABEX_PIPE_DIR");
            string log = Environment.GetEnvironmentVariable("VALRABEX_LOG");
            long logLength = File.Exists(log) ? new FileInfo(log).Length : 0;
            try
            {
                Environment.SetEnvironmentVariable("VALRABEX_PIPE_DIR", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
                Settings.SendUpdate(true, false);
            }
            finally
            {
                Environment.SetEnvironmentVariable("VALRABEX_PIPE_DIR", pipeDir);
            }
            Assert.Contains(" ERR ", File.ReadAllText(log).Substring((int)logLength));

            int from = TestHost.ServiceLineCount;
            Settings.SendUpdate(true, false);
            TestHost.WaitForService(from, "exe again.exe");
        }
    }
}

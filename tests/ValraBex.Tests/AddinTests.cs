using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EnvDTE;
using IdeHost;
using ValraBex;
using Xunit;

namespace ValraBex.Tests
{
    /// <summary>
    /// The add-in as the packages call it: created, then reached through dynamic.
    /// </summary>
    [Collection("IDE")]
    public class AddinTests
    {
        static dynamic Connect(HostDte dte, string solution)
        {
            dte.HostSolution.Open(solution);
            dynamic addin = new Addin();
            Array custom = Array.CreateInstance(typeof(object), 1);
            addin.OnConnection(dte, Extensibility.ext_ConnectMode.ext_cm_Startup, null, ref custom);
            return addin;
        }

        static bool Latched(dynamic addin)
        {
            vsCommandStatus status = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled;
            object text = null;
            addin.QueryStatus("Addin.EnableDisable", vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
            return (status & vsCommandStatus.vsCommandStatusLatched) != 0;
        }

        static void Exec(dynamic addin, string command)
        {
            object arguments = null;
            bool handled = false;
            addin.Exec(command, vsCommandExecOption.vsCommandExecOptionDoDefault, ref arguments, ref arguments, ref handled);
            Assert.True(handled);
        }

        [Fact]
        public void EnableDisableFlipsTheLatchAndTheStoredSetting()
        {
            dynamic addin = Connect(TestHost.NewDte(), "/solutions/" + Guid.NewGuid() + "/e.sln");
            Assert.True(Latched(addin));
            Exec(addin, "Addin.EnableDisable");
            Assert.False(Latched(addin));
            Settings.Load();
            Assert.False(Settings.CurrentSolutionSettings.addinEnabled);
            Exec(addin, "Addin.EnableDisable");
            Assert.True(Latched(addin));
        }

        [Fact]
        public void AttachNowAttachesToWhatAnEnabledRuleNames()
        {
            HostDte dte = TestHost.NewDte();
            dynamic addin = Connect(dte, "/solutions/" + Guid.NewGuid() + "/n.sln");
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            List<System.Diagnostics.Process> started = new List<System.Diagnostics.Process>();
            try
            {
                foreach (string name in new[] { "named.exe", "unnamed.exe", "disabled.exe" })
                {
                    File.Copy("/bin/sleep", Path.Combine(folder, name));
                    started.Add(System.Diagnostics.Process.Start(Path.Combine(folder, name), "60"));
                }
                Settings.CurrentSolutionSettings.exes.Add(new _ExeSettings { name = folder.Replace('/', '\\') + "\\n*.exe", debuggerType = DebuggerType.Managed });
                Settings.CurrentSolutionSettings.exes.Add(new _ExeSettings { name = "disabled.exe", enabled = false });

                Exec(addin, "Addin.AttachNow");

                string attach = Assert.Single(dte.HostDebugger.Attaches);
                Assert.Equal(Path.Combine(folder, "named.exe") + "|" + started[0].Id + "|" + Settings.DebuggerTypeToEngine(DebuggerType.Managed), attach);
            }
            finally
            {
                foreach (System.Diagnostics.Process process in started) process.Kill();
            }
        }

        [Fact]
        public void AttachNowMeetsConditionsAndChildRulesFromTheProcessDetails()
        {
            HostDte dte = TestHost.NewDte();
            dynamic addin = Connect(dte, "/solutions/" + Guid.NewGuid() + "/d.sln");
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            string windowsFolder = folder.Replace('/', '\\');
            File.Copy("/bin/sleep", Path.Combine(folder, "cond.exe"));
            File.Copy("/bin/sleep", Path.Combine(folder, "child.exe"));
            File.Copy("/bin/sh", Path.Combine(folder, "shell.exe"));
            try
            {
                System.Diagnostics.Process.Start(Path.Combine(folder, "cond.exe"), "60");
                System.Diagnostics.Process meets = System.Diagnostics.Process.Start(Path.Combine(folder, "cond.exe"), "infinity");
                System.Diagnostics.Process shell = System.Diagnostics.Process.Start(Path.Combine(folder, "shell.exe"), "-c \"'" + Path.Combine(folder, "child.exe") + "' 60 & wait\"");
                System.Diagnostics.Process unparented = System.Diagnostics.Process.Start(Path.Combine(folder, "child.exe"), "60");
                System.Threading.Thread.Sleep(300);
                Settings.CurrentSolutionSettings.exes.Add(new _ExeSettings { name = windowsFolder + "\\cond.exe", condition = new _Condition { commandLine = "infinity" } });
                Settings.CurrentSolutionSettings.exes.Add(new _ExeSettings { name = windowsFolder + "\\shell.exe" });
                Settings.CurrentSolutionSettings.exes.Add(new _ExeSettings { name = windowsFolder + "\\child.exe", childDebugging = ChildDebugging.Children });

                // The second run finds the shell debugged, whichever order the processes came in.
                Exec(addin, "Addin.AttachNow");
                Exec(addin, "Addin.AttachNow");

                string[] attached = dte.HostDebugger.Attaches.Select(attach => string.Join("|", attach.Split('|').Take(2))).OrderBy(attach => attach).ToArray();
                Assert.Equal(3, attached.Length);
                Assert.StartsWith(Path.Combine(folder, "child.exe") + "|", attached[0]);
                Assert.NotEqual(Path.Combine(folder, "child.exe") + "|" + unparented.Id, attached[0]);
                Assert.Equal(Path.Combine(folder, "cond.exe") + "|" + meets.Id, attached[1]);
                Assert.Equal(Path.Combine(folder, "shell.exe") + "|" + shell.Id, attached[2]);
            }
            finally
            {
                foreach (EnvDTE.Process process in dte.HostDebugger.LocalProcesses)
                {
                    if (process.Name.StartsWith(folder)) System.Diagnostics.Process.GetProcessById(process.ProcessID).Kill();
                }
            }
        }

        [Fact]
        public void ConfigureOpensTheOptionsDialog()
        {
            dynamic addin = Connect(TestHost.NewDte(), "/solutions/" + Guid.NewGuid() + "/c.sln");
            Form shown = null;
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                shown = Application.OpenForms.OfType<OptionsForm>().FirstOrDefault();
                if (shown != null) { timer.Stop(); shown.Close(); }
            };
            timer.Start();
            Exec(addin, "Addin.Configure");
            Assert.NotNull(shown);
        }

        [Fact]
        public void SolutionEventsSelectTheSolutionUntilShutdown()
        {
            HostDte dte = TestHost.NewDte();
            string first = "/solutions/" + Guid.NewGuid() + "/one.sln", renamed = first.Replace("one", "two");
            dynamic addin = Connect(dte, first);
            Assert.Equal(first, Settings.SolutionPath);
            Settings.CurrentSolutionSettings.exes.Add(new _ExeSettings { name = "kept.exe" });
            Settings.Save();

            dte.HostSolution.SaveAs(renamed);
            Assert.Equal(renamed, Settings.SolutionPath);
            Assert.Equal("kept.exe", Assert.Single(Settings.CurrentSolutionSettings.exes).name);
            dte.HostSolution.Close(false);
            Assert.Equal(Consts.NoSolution, Settings.SolutionPath);

            int from = TestHost.ServiceLineCount;
            Array custom = Array.CreateInstance(typeof(object), 1);
            addin.OnBeginShutdown(ref custom);
            TestHost.WaitForService(from, "0 exe(s)");
            dte.HostSolution.Open(first);
            Assert.Equal(Consts.NoSolution, Settings.SolutionPath);
        }
    }
}

using System.IO;
using System.Text;
using ValraBex;
using Xunit;

namespace ValraBex.Tests
{
    public class RuleTests
    {
        [Fact]
        public void ExeSettingsMatchANameOrAFolderAndPattern()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "valrabex-rule-" + Path.GetRandomFileName())).FullName;
            File.WriteAllText(Path.Combine(folder, "Worker.exe"), "");
            File.WriteAllText(Path.Combine(folder, "Other.exe"), "");

            _ExeSettings plain = new _ExeSettings { name = "worker.exe" };
            Assert.True(plain.isMatch(Path.Combine("/any/where", "WORKER.EXE")));
            Assert.False(plain.isMatch("/x/other.exe"));
            Assert.Equal(new[] { "worker.exe" }, plain.scan());

            _ExeSettings inFolder = new _ExeSettings { name = folder.Replace('/', '\\') + "\\w*.exe" };
            Assert.True(inFolder.isMatch(Path.Combine(folder, "Worker.exe")));
            Assert.False(inFolder.isMatch(Path.Combine(folder, "Other.exe")));
            Assert.False(inFolder.isMatch("/elsewhere/Worker.exe"));
            Assert.Equal(new[] { Path.Combine(folder, "Worker.exe") }, inFolder.scan());
            Assert.False(inFolder.isMatch((EnvDTE.Processes)null));
        }

        [Fact]
        public void AttachDataWritesIdExesAndPids()
        {
            AttachData data = new AttachData();
            data.Exes.Add(new AttachData.ExeSetting("a.exe", (int)ChildDebugging.Children));
            data.Pids.Add(42);
            StringBuilder sb = new StringBuilder();
            data.Serialize(sb);
            string sep = Settings.DecodeString("Aw..");
            Assert.Equal((uint)System.Diagnostics.Process.GetCurrentProcess().Id, data.ProcessId);
            Assert.Equal(data.ProcessId + sep + "a.exe" + sep + "1" + sep + sep + "42" + sep + sep, sb.ToString());
        }

        [Fact]
        public void EnumTextsRoundTrip()
        {
            foreach (ChildDebugging value in new[] { ChildDebugging.All, ChildDebugging.Children, ChildDebugging.Grandchildren, ChildDebugging.NoDuplicates })
                Assert.Equal(value, Settings.ParseChildDebugging(Settings.ChildDebuggingToString(value)));
            foreach (DebuggerType value in new[] { DebuggerType.Managed, DebuggerType.Native, DebuggerType.CoreCLR })
                Assert.Equal(value, Settings.ParseDebuggerType(Settings.DebuggerTypeToString(value)));
            foreach (OnAttachAction value in new[] { OnAttachAction.Break, OnAttachAction.Continue })
                Assert.Equal(value, Settings.ParseOnAttachAction(Settings.OnAttachActionToString(value)));
        }

        [Fact]
        public void LicenceVerifyRefusesWithoutItsKey()
        {
            string name, number, error;
            Assert.False(Licence.Verify("anything", out name, out number, out error));
            Assert.NotEqual("", error);
        }
    }
}

using System;
using System.IO;
using ValraBex;
using Xunit;

namespace ValraBex.Tests
{
    [Collection("IDE")]
    public class SettingsTests
    {
        [Fact]
        public void RulesAreKeptPerSolutionAndMoveWithARename()
        {
            TestHost.NewDte();
            string a = "/solutions/" + Guid.NewGuid() + "/a.sln", b = "/solutions/" + Guid.NewGuid() + "/b.sln", c = a.Replace("a.sln", "c.sln");

            Settings.SetSolution(a);
            Settings.CurrentSolutionSettings.exes.Add(new _ExeSettings { name = "a.exe", childDebugging = ChildDebugging.Children, condition = new _Condition { commandLine = "--serve" } });
            Settings.Save();
            Settings.SetSolution(b);
            Assert.Empty(Settings.CurrentSolutionSettings.exes);
            Settings.CurrentSolutionSettings.exes.Add(new _ExeSettings { name = "b.exe", enabled = false });
            Settings.CurrentSolutionSettings.addinEnabled = false;
            Settings.Save();

            Settings.SetSolution(a);
            _ExeSettings rule = Assert.Single(Settings.CurrentSolutionSettings.exes);
            Assert.Equal("a.exe", rule.name);
            Assert.Equal(ChildDebugging.Children, rule.childDebugging);
            Assert.Equal("--serve", rule.condition.commandLine);
            Assert.True(Settings.CurrentSolutionSettings.addinEnabled);

            Settings.RenameSolution(c);
            Settings.Load();
            Assert.False(Settings.AllSolutionSettings.ContainsKey(a));
            Assert.Equal("a.exe", Assert.Single(Settings.AllSolutionSettings[c].exes).name);
            Assert.False(Assert.Single(Settings.AllSolutionSettings[b].exes).enabled);
            Assert.False(Settings.AllSolutionSettings[b].addinEnabled);
        }
    }
}

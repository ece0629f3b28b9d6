using System;
using System.Reflection;
using Microsoft.Win32;
using ValraBex;
using Xunit;

namespace ValraBex.Tests
{
    public class TrialTests
    {
        static string Field(string name)
        {
            return (string)typeof(Settings).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        /// <summary>
        /// Sets the stored trial value (days scaled by 1979, 'f', ticks of the last counted day) and
        /// makes the next check read it again.
        /// </summary>
        static void Store(string value)
        {
            Registry.SetValue(Field("trialRegistryKey"), Field("trialRegistryValue"), value);
            Settings.TrialDaysLeft = 999;
        }

        [Fact]
        public void TrialCountsADayPerCalendarDayAndExpires()
        {
            Settings.CheckTrial(true, false);
            try
            {
                Store("");
                Assert.True(Settings.CheckTrial(true, true));
                Assert.Equal(10, Settings.TrialDaysLeft);
                Assert.True(Settings.CheckTrial(true, true));
                Assert.Equal(10, Settings.TrialDaysLeft);

                Store((5 * 1979) + "f" + DateTime.Now.AddDays(-1).Ticks);
                Assert.True(Settings.CheckTrial(true, true));
                Assert.Equal(4, Settings.TrialDaysLeft);
                Settings.TrialDaysLeft = 999;
                Assert.True(Settings.CheckTrial(true, true));
                Assert.Equal(4, Settings.TrialDaysLeft);

                Store("0f" + DateTime.Now.AddDays(-1).Ticks);
                Assert.False(Settings.CheckTrial(true, true));
                Assert.Equal(0, Settings.TrialDaysLeft);
            }
            finally
            {
                Store("");
            }
        }
    }
}

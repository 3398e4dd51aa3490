/*
 * Checks ReservedClass.ExchangeAlias without starting the form, so no OnUi is needed. "id" gives
 * the registry user name, "DATE" today as yyyyMMdd, "Time" the clock as HHmmss, and any other word
 * an empty string.
 */
using System;
using System.Globalization;
using JobLoader;
using Xunit;

namespace ActiveBackWall.Tests
{
    //*****************************************************************
    // JobLoader: ReservedClass.ExchangeAlias.
    //*****************************************************************
    public class JobLoaderTests : BackWallTest
    {
        [Fact]
        public void ExchangeAliasGivesUserDateAndTimeInAnyCaseAndEmptyForOtherWords()
        {
            ReservedClass reserved = new ReservedClass();
            SetValue(SECURITY_KEY, "username", "tester");

            Assert.Equal("tester", reserved.ExchangeAlias("id"));
            Assert.Equal(DateTime.Now.ToString("yyyyMMdd"), reserved.ExchangeAlias("DATE"));
            // ParseExact puts today's date on the returned time, so the difference from now
            // measures the delay since the call, truncated to whole seconds.
            DateTime time = DateTime.ParseExact(reserved.ExchangeAlias("Time"), "HHmmss", CultureInfo.InvariantCulture);
            Assert.InRange(DateTime.Now - time, TimeSpan.Zero, TimeSpan.FromSeconds(2));
            Assert.Equal("", reserved.ExchangeAlias("name"));
        }
    }
}

/*
 * Checks two of the sync program's GMod conversions, which turn their input into an int or a
 * fixed-format date text, giving 0 or an empty string when the input cannot be read.
 */
extern alias sync;
using System.Globalization;
using System.Threading;
using Xunit;

namespace J3Main.Tests.Sync
{
    using GMod = sync::J3Main.GMod;

    // The conversions OffLieSync applies to every value it copies into the offline file.
    public class SyncGModTests
    {
        [Fact]
        public void ConvertToInt_ReadsNumbersAndBooleanTextAndFallsBackToZero()
        {
            Assert.Equal(42, GMod.ConvertToInt("42"));
            // Boolean text counts too, so "True" becomes 1, while other text and null fall to 0.
            Assert.Equal(1, GMod.ConvertToInt("True"));
            Assert.Equal(0, GMod.ConvertToInt("abc"));
            Assert.Equal(0, GMod.ConvertToInt(null));
        }

        [Fact]
        public void ConvertToDateTimeString_WritesTheFixedPatternOrEmpty()
        {
            var saved = Thread.CurrentThread.CurrentCulture;
            // The Korean culture lets its afternoon marker parse, and the finally restores the
            // thread's culture for the tests that follow.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("ko-KR");
            try
            {
                // The output uses a 24-hour clock whatever the culture, so 3:04:05 in the
                // afternoon becomes 15:04:05.
                Assert.Equal("2018-03-21 15:04:05", GMod.ConvertToDateTimeString("2018-03-21 오후 3:04:05"));
                Assert.Equal(string.Empty, GMod.ConvertToDateTimeString("not a date"));
                Assert.Equal(string.Empty, GMod.ConvertToDateTimeString(""));
            }
            finally { Thread.CurrentThread.CurrentCulture = saved; }
        }
    }
}

/*
 * Checks NumericText and DateTerm, the static rules the number and date controls use. They parse
 * typed text to decimal, build .NET format strings from places and flags, clamp values, and derive
 * date ranges and date text. Every call depends only on its arguments, so the tests need no
 * controls.
 */
using System;
using MjWpfControls;
using Xunit;

namespace J3Main.Tests.MjWpf
{
    // The rules MjNumericBox, the grid's number columns, MjDateEdit and MjDateTerm use (NumericText, DateTerm).
    public class NumberAndDateTests
    {
        [Fact]
        public void A_numeric_box_gives_back_the_number_typed()
        {
            Assert.Equal(1234.5m, NumericText.Parse("1,234.50"));
            Assert.Equal(-12m, NumericText.Parse(" -12 "));
            Assert.Equal(0m, NumericText.Parse(""));
            // Text that does not parse as a whole gives 0, not the leading 12.
            Assert.Equal(0m, NumericText.Parse("12a"));
        }

        [Fact]
        public void Numbers_show_with_their_places_and_separators()
        {
            Assert.Equal("1,234.50", NumericText.Format(1234.5m, 2));
            // With no places, 1234.5 rounds up to 1,235.
            Assert.Equal("1,235", NumericText.Format(1234.5m, 0));
            // hideZero makes zero format as empty text, while a negative value still shows with
            // its places; the invariant culture fixes the separators the expected text uses.
            Assert.Equal("", 0m.ToString(NumericText.FormatString(2, hideZero: true)));
            Assert.Equal("-3.00", (-3m).ToString(NumericText.FormatString(2, hideZero: true), System.Globalization.CultureInfo.InvariantCulture));
            // useComma false drops the thousands separator, and fixedPoint false on the next line
            // keeps up to two places but drops the trailing zero.
            Assert.Equal("1234", 1234m.ToString(NumericText.FormatString(0, useComma: false)));
            Assert.Equal("1,234.5", 1234.5m.ToString(NumericText.FormatString(2, fixedPoint: false), System.Globalization.CultureInfo.InvariantCulture));
            // A value above the upper bound comes back as the bound.
            Assert.Equal(10m, NumericText.Clamp(25m, 0m, 10m));
        }

        [Fact]
        public void A_date_term_gives_the_month_and_refuses_more_than_a_year()
        {
            // The month's last day follows the calendar, here the 29th of a leap-year February.
            Assert.Equal(new[] { new DateTime(2024, 2, 1), new DateTime(2024, 2, 29) }, DateTerm.ThisMonth(new DateTime(2024, 2, 10)));
            // The time of day is dropped from the end of the range.
            Assert.Equal(new[] { new DateTime(2024, 2, 1), new DateTime(2024, 2, 10) }, DateTerm.ThisMonthToday(new DateTime(2024, 2, 10, 15, 0, 0)));
            // A range ending on the year's last day is not more than a year; one ending a day
            // later is.
            Assert.False(DateTerm.IsMoreThanOneYear(new DateTime(2024, 1, 1), new DateTime(2024, 12, 31)));
            Assert.True(DateTerm.IsMoreThanOneYear(new DateTime(2024, 1, 1), new DateTime(2025, 1, 1)));
        }

        [Fact]
        public void A_date_editor_reads_its_value_as_a_date()
        {
            Assert.Equal(new DateTime(2024, 1, 31), DateTerm.ToDate("2024-01-31"));
            Assert.Null(DateTerm.ToDate(null));
            Assert.Null(DateTerm.ToDate("  "));
            // Only the date part is written, as year-month-day.
            Assert.Equal("2024-01-31", DateTerm.Text(new DateTime(2024, 1, 31, 23, 0, 0)));
        }
    }
}

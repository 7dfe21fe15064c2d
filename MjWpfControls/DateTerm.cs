using System;
using System.Globalization;

namespace MjWpfControls
{
    /// <summary>The date rules of MjDateEdit and MjDateTerm (no WPF here).</summary>
    public static class DateTerm
    {
        /// <summary>A date as the SQL of the callers writes it: "yyyy-MM-dd".</summary>
        public static string Text(DateTime date) => date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        /// <summary>The date an editor's value holds: a DateTime, or text such as "2024-01-31" or "20240131"; null when none.</summary>
        public static DateTime? ToDate(object value)
        {
            if (value is DateTime d) return d;
            string s = value as string;
            if (string.IsNullOrWhiteSpace(s)) return null;
            DateTime r;
            if (DateTime.TryParseExact(s.Trim(), new[] { "yyyyMMdd", "yyyy-MM-dd", "yyyy/MM/dd", "yyyy.MM.dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out r)) return r;
            return DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out r) ? r : (DateTime?)null;
        }

        /// <summary>The first and the last day of the month of <paramref name="today"/>.</summary>
        public static DateTime[] ThisMonth(DateTime today)
        {
            var first = new DateTime(today.Year, today.Month, 1);
            return new[] { first, first.AddMonths(1).AddDays(-1) };
        }

        /// <summary>The first day of the month of <paramref name="today"/>, and today.</summary>
        public static DateTime[] ThisMonthToday(DateTime today) => new[] { new DateTime(today.Year, today.Month, 1), today.Date };

        /// <summary>True when the term reaches a year or more past its start (2024-01-01 ~ 2024-12-31 is within a year, ~ 2025-01-01 is not).</summary>
        public static bool IsMoreThanOneYear(DateTime from, DateTime to) => to.Date >= from.Date.AddYears(1);
    }
}

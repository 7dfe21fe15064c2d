using System;
using System.Globalization;

namespace MjWpfControls
{
    /// <summary>How the numeric boxes and the grid's number columns read and show numbers (no WPF here).</summary>
    public static class NumericText
    {
        /// <summary>The number in a box's text: thousands separators and spaces are allowed; empty or unreadable text is 0.</summary>
        public static decimal Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return 0m;
            decimal value;
            return decimal.TryParse(text.Replace(" ", ""), NumberStyles.Number, CultureInfo.InvariantCulture, out value) ? value : 0m;
        }

        /// <summary>Shown text: thousands separated, exactly <paramref name="decimals"/> places (1234.5, 2 -> "1,234.50").</summary>
        public static string Format(decimal value, int decimals)
            => Math.Round(value, Math.Max(0, decimals), MidpointRounding.AwayFromZero).ToString(FormatString(decimals), CultureInfo.InvariantCulture);

        /// <summary>The .NET format of a number: up to <paramref name="decimals"/> places ("#,##0.##"), always that many
        /// when <paramref name="fixedPoint"/> ("#,##0.00"); without the separator when not <paramref name="useComma"/>;
        /// <paramref name="hideZero"/> shows zero as blank.</summary>
        public static string FormatString(int decimals, bool fixedPoint = true, bool hideZero = false, bool useComma = true)
        {
            string f = (useComma ? "#,##0" : "0") + (decimals > 0 ? "." + new string(fixedPoint ? '0' : '#', decimals) : "");
            return hideZero ? f + ";-" + f + ";''" : f;
        }

        /// <summary>The value kept inside [min, max].</summary>
        public static decimal Clamp(decimal value, decimal min, decimal max) => value < min ? min : value > max ? max : value;

        /// <summary>Whether a character typed into a numeric box may go in (digits, sign, separators, a point when decimals are allowed).</summary>
        public static bool IsInputChar(char c, int decimals) => char.IsDigit(c) || c == '-' || c == ',' || (c == '.' && decimals > 0);
    }
}

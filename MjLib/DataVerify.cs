using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace MjLib
{
    /// <summary>Format checks of the values entered on the forms (Korean numbers, e-mail, zip code, password).</summary>
    public static class DataVerify
    {
        static string Digits(string value) => (value ?? "").Trim().Replace("-", "").Replace(" ", "");

        static int[] ToDigits(string s) => s.Select(c => c - '0').ToArray();

        public static bool IsNumeric(string value)
        {
            double d;
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
        }

        /// <summary>Zip code: 5 digits, or the former 6 (123-456).</summary>
        public static bool IsValidZipCode(string value) => Regex.IsMatch((value ?? "").Trim(), @"^(\d{5}|\d{3}-?\d{3})$");

        public static bool IsValidEmail(string value) => Regex.IsMatch((value ?? "").Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s.]+$");

        /// <summary>Business registration number: 10 digits (hyphens allowed) whose last is the check digit.</summary>
        public static bool IsValidSaUpNumb(string value, bool allowEmpty = true)
        {
            string s = Digits(value);
            if (s.Length == 0) return allowEmpty;
            if (!Regex.IsMatch(s, @"^\d{10}$")) return false;
            int[] d = ToDigits(s), w = { 1, 3, 7, 1, 3, 7, 1, 3, 5 };
            int sum = Enumerable.Range(0, 9).Sum(i => d[i] * w[i]) + d[8] * 5 / 10;
            return (10 - sum % 10) % 10 == d[9];
        }

        /// <summary>Resident (or foreigner) registration number: 13 digits whose last is the check digit.</summary>
        public static bool IsValidJuMinNumb(string value)
        {
            string s = Digits(value);
            if (!Regex.IsMatch(s, @"^\d{13}$")) return false;
            int[] d = ToDigits(s), w = { 2, 3, 4, 5, 6, 7, 8, 9, 2, 3, 4, 5 };
            int sum = Enumerable.Range(0, 12).Sum(i => d[i] * w[i]);
            bool foreigner = d[6] >= 5 && d[6] <= 8;
            return ((foreigner ? 13 : 11) - sum % 11) % 10 == d[12];
        }

        /// <summary>Either a business or a resident registration number.</summary>
        public static bool IsValidSaUpJuMinNumb(string value) => IsValidSaUpNumb(value, false) || IsValidJuMinNumb(value);

        /// <summary>
        /// Password rule: at least 10 characters of two kinds (letters, digits, symbols) or 8 of all
        /// three, no spaces. A breach is shown to the user.
        /// </summary>
        public static bool IsValidPassword(string value, bool allowEmpty)
        {
            string msg = PasswordProblem(value, allowEmpty);
            if (msg != null) MsgBox.ShowExclamation(msg, "비밀번호 확인");
            return msg == null;
        }

        /// <summary>Why the password breaks the rule, null when it keeps it.</summary>
        internal static string PasswordProblem(string value, bool allowEmpty)
        {
            value = value ?? "";
            if (value.Length == 0) return allowEmpty ? null : "비밀번호를 입력하세요.";
            if (value.Any(char.IsWhiteSpace)) return "비밀번호에 공백을 사용할 수 없습니다.";
            int kinds = (value.Any(c => c < 128 && char.IsLetter(c)) ? 1 : 0) + (value.Any(char.IsDigit) ? 1 : 0)
                + (value.Any(c => !char.IsLetterOrDigit(c)) ? 1 : 0);
            if ((kinds >= 3 && value.Length >= 8) || (kinds == 2 && value.Length >= 10)) return null;
            return "비밀번호는 영문, 숫자, 특수문자 중 2종류 이상을 조합하여 10자리 이상,\n3종류를 조합하면 8자리 이상이어야 합니다.";
        }
    }
}

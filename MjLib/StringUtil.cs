using System.Linq;
using System.Text;

namespace MjLib
{
    public static class StringUtil
    {
        /// <summary>Printed width of the text: 1 for an ASCII character, 2 for others (Hangul).</summary>
        public static int GetKoreanLength(string text) => (text ?? "").Sum(c => c < 128 ? 1 : 2);

        /// <summary>Roman numeral of a positive number (1 = I, 4 = IV, 12 = XII); "" for 0 or less.</summary>
        public static string GetRomaNum(int number)
        {
            int[] values = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
            string[] marks = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
            var sb = new StringBuilder();
            for (int i = 0; i < values.Length; i++)
                for (; number >= values[i]; number -= values[i]) sb.Append(marks[i]);
            return sb.ToString();
        }
    }
}

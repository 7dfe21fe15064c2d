/*
 * Checks MjLib's static helpers by input and expected result: DataVerify's number, format and
 * password rules, RecentListUtil's most-recent list, StringUtil's text measures, CompressUtil's
 * Base64 round trip and XmlConfig's file-backed settings. Each test stands alone, and the only
 * shared state is the XmlConfig test's file under the temp folder, which it deletes before and
 * after.
 */
using System.Collections.Generic;
using System.IO;
using MjLib;
using Xunit;

namespace J3Main.Tests.MjLibTests
{
    public class UtilTests
    {
        [Fact]
        public void RegistrationNumbersNeedTheirCheckDigit()
        {
            Assert.True(DataVerify.IsValidSaUpNumb("220-81-62517"));
            // Only the last digit differs from the accepted number, so the check digit alone makes
            // it fail.
            Assert.False(DataVerify.IsValidSaUpNumb("220-81-62518"));
            Assert.False(DataVerify.IsValidSaUpNumb("22081625"));
            // An empty number passes by default and fails only when the second argument is false.
            Assert.True(DataVerify.IsValidSaUpNumb(""));
            Assert.False(DataVerify.IsValidSaUpNumb("", false));

            Assert.True(DataVerify.IsValidJuMinNumb("800101-1234560"));
            Assert.False(DataVerify.IsValidJuMinNumb("800101-1234561"));
            Assert.True(DataVerify.IsValidJuMinNumb("800101-5234563"));     // foreigner: other check rule
            // The combined check takes either form without hyphens: thirteen digits as a resident
            // number, ten as a business number, while five digits fit neither.
            Assert.True(DataVerify.IsValidSaUpJuMinNumb("8001011234560"));
            Assert.True(DataVerify.IsValidSaUpJuMinNumb("2208162517"));
            Assert.False(DataVerify.IsValidSaUpJuMinNumb("12345"));
        }

        [Fact]
        public void FormatChecks()
        {
            Assert.True(DataVerify.IsValidZipCode("06236"));
            Assert.True(DataVerify.IsValidZipCode("135-080"));
            Assert.False(DataVerify.IsValidZipCode("1350"));
            Assert.True(DataVerify.IsValidEmail("a.b@example.co.kr"));
            Assert.False(DataVerify.IsValidEmail("a@b"));
            Assert.False(DataVerify.IsValidEmail("a b@example.com"));
            Assert.True(DataVerify.IsNumeric("7"));
            Assert.False(DataVerify.IsNumeric("a"));
        }

        [Fact]
        public void PasswordRuleWantsLengthByKindsOfCharacters()
        {
            // PasswordProblem returns null for an acceptable password and a message otherwise; the
            // comments give kinds and length, so three kinds pass at 9 characters while two need
            // 10.
            Assert.Null(DataVerify.PasswordProblem("abcd1234!", false));     // 3 kinds, 9
            Assert.Null(DataVerify.PasswordProblem("abcde12345", false));    // 2 kinds, 10
            Assert.NotNull(DataVerify.PasswordProblem("abcd1234", false));   // 2 kinds, 8
            // Twelve letters are one kind only, so length alone does not pass; the next password
            // fails though it has letters, digits and a symbol, because it contains spaces.
            Assert.NotNull(DataVerify.PasswordProblem("abcdefghijkl", false));
            Assert.NotNull(DataVerify.PasswordProblem("abc 1234 !x", false));
            Assert.NotNull(DataVerify.PasswordProblem("", false));
            // With the second argument true an empty password is allowed.
            Assert.Null(DataVerify.PasswordProblem("", true));
        }

        [Fact]
        public void RecentListKeepsNewestFirstWithoutDuplicates()
        {
            // The empty entry between the semicolons is dropped on load, and inserting "a" removes
            // "A", so duplicates are matched without regard to case and the new item goes first.
            List<string> list = RecentListUtil.LoadList("B;A;;C");
            RecentListUtil.Insert(list, "a");
            Assert.Equal("a;B;C", RecentListUtil.GetString(list));
            // Twelve more inserts push the list past its cap: it stays at 10 entries with the last
            // one inserted at the front.
            for (int i = 0; i < 12; i++) RecentListUtil.Insert(list, "U" + i);
            Assert.Equal(10, list.Count);
            Assert.Equal("U11", list[0]);
        }

        [Fact]
        public void TextHelpers()
        {
            // Hangul syllables count two each: 2 for "AB", 4 for the two syllables and 1 for "c",
            // 7 in all.
            Assert.Equal(7, StringUtil.GetKoreanLength("AB가나c"));
            Assert.Equal("XIV", StringUtil.GetRomaNum(14));
            Assert.Equal("MCMXCIX", StringUtil.GetRomaNum(1999));
            string layout = "<Layout 이름=\"그리드\">" + new string('x', 500) + "</Layout>";
            string zipped = CompressUtil.ZipToBase64String(layout);
            // Five hundred repeated characters compress well, so the Base64 text is shorter than
            // the input, and the round trip restores it exactly, Hangul included.
            Assert.True(zipped.Length < layout.Length);
            Assert.Equal(layout, CompressUtil.UnZipFromBase64String(zipped));
            // Text that is not compressed Base64 gives an empty string instead of an exception.
            Assert.Equal("", CompressUtil.UnZipFromBase64String("<Layout/>"));
        }

        [Fact]
        public void XmlConfigKeepsValuesInItsFile()
        {
            // Deleting the file first makes the first read see no stored value.
            string path = Path.Combine(Path.GetTempPath(), "mjlib_SaleWindow.dat");
            File.Delete(path);
            var cfg = new XmlConfig(path);
            Assert.Equal("800", cfg.GetValue("WindowWidth", "800"));
            Assert.True(cfg.SetValue("WindowWidth", "1024"));
            Assert.True(cfg.SetValue("Memo", "<&\"'>"));
            // A new instance reads the file again, so the values below show SetValue wrote
            // through, XML special characters included.
            cfg = new XmlConfig(path);
            Assert.Equal("1024", cfg.GetValue("WindowWidth", "800"));
            Assert.Equal("<&\"'>", cfg.GetValue("Memo", ""));
            cfg.DeleteKey("Memo");
            // DeleteKey also reaches the file, so a fresh instance falls back to the default.
            Assert.Equal("none", new XmlConfig(path).GetValue("Memo", "none"));
            File.Delete(path);
        }
    }
}

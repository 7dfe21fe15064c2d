/*
 * Builds FindSetup objects over an in-memory config and checks the WHERE text GetSQL makes from a
 * search text. Each checked field adds a condition by its FindMatch rule, the conditions are
 * joined with OR, and quoting follows the database kind. Fields are registered with Add before
 * GetSQL or LoadRecentSetting. SaveSetting and LoadRecentSetting carry the checked state through
 * the IConfigManager, so a second FindSetup over the same config sees the first one's choices.
 */
using System.Collections.Generic;
using MjLib;
using MjLib.DB;
using MjWpfForms;
using Xunit;

namespace J3Main.Tests.MjWpf
{
    // The filter a FindSetupWindow builds from the fields a screen registers, and the checks it keeps (FindSetup).
    public class FindSetupTests
    {
        /// <summary>
        /// Values live only in the dictionary, so each test starts empty unless it shares an
        /// instance.
        /// </summary>
        sealed class MemoryConfig : IConfigManager
        {
            public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
            public string GetID() => "Test_FindSetup";
            public string GetValue(string key, string defaultValue) => Values.TryGetValue(key, out var v) ? v : defaultValue;
            public bool SetValue(string key, string value) { Values[key] = value; return true; }
            public void DeleteKey(string key) => Values.Remove(key);
        }

        [Fact]
        public void The_search_text_is_looked_for_in_the_checked_fields_by_their_rule()
        {
            var s = new FindSetup(DataBaseKind.MDB, new MemoryConfig());
            s.Add("a.code", "코드", true, FindMatch.Equal, true);
            s.Add("a.name", "이름", false, FindMatch.Contains, true);
            s.Add("a.norm", "규격", false, FindMatch.StartsWith, true);
            s.Add("a.memo", "메모", false, FindMatch.Contains, false);
            // The memo field was added unchecked, so three of the four fields count.
            Assert.Equal(3, s.SelCount());
            // The text is trimmed, and the field marked true in Add is compared without quotes.
            // Contains wraps the text in % on both sides, StartsWith adds % only after it, and the
            // unchecked memo field is left out.
            Assert.Equal("a.code = 12 OR a.name LIKE '%12%' OR a.norm LIKE '12%'", s.GetSQL(" 12 "));
            // A word cannot be a number field's value: that field drops out; quotes are doubled for Access.
            Assert.Equal("a.name LIKE '%O''Neil%' OR a.norm LIKE 'O''Neil%'", s.GetSQL("O'Neil"));
        }

        [Fact]
        public void The_other_rules_and_MySQL_quoting()
        {
            var s = new FindSetup(DataBaseKind.MySQL, new MemoryConfig());
            s.Add("a.bcode", "바코드", false, FindMatch.Number, true);
            s.Add("a.name", "상품명", false, FindMatch.AllWords, true);
            // Number compares as quoted text, and AllWords puts its word conditions in
            // parentheses. For the word text on the next line the Number field drops out, the
            // words are joined with AND, and the quote is escaped with a backslash for MySQL.
            Assert.Equal("a.bcode = '880123' OR (a.name LIKE '%880123%')", s.GetSQL("880123"));
            Assert.Equal("(a.name LIKE '%red%' AND a.name LIKE '%it\\'s%')", s.GetSQL("red it's"));

            var list = new FindSetup(DataBaseKind.MySQL, new MemoryConfig());
            list.Add("a.code", "코드", true, FindMatch.InList, true);
            // Items are split on commas and trimmed; "x" is not a number, so only 3 and 5 reach
            // the list.
            Assert.Equal("a.code IN (3, 5)", list.GetSQL("3, 5,x"));

            var card = new FindSetup(DataBaseKind.MySQL, new MemoryConfig());
            card.Add("a.card", "카드", false, FindMatch.EqualOrContains, true);
            // A leading "=" asks for exact equality with the rest, comma and all; without it the
            // field is searched as Contains.
            Assert.Equal("a.card = '3,5'", card.GetSQL("=3,5"));
            Assert.Equal("a.card LIKE '%3%'", card.GetSQL("3"));
        }

        [Fact]
        public void No_checked_field_that_can_hold_the_text_matches_nothing()
        {
            var s = new FindSetup(DataBaseKind.MDB, new MemoryConfig());
            s.Add("a.code", "코드", true, FindMatch.Equal, true);
            // The only field takes numbers, so "abc" leaves no condition and GetSQL returns a
            // clause that is always false instead of an empty one.
            Assert.Equal("1=0", s.GetSQL("abc"));
        }

        [Fact]
        public void The_checks_the_user_set_are_kept_through_the_config()
        {
            var cfg = new MemoryConfig();
            var s = new FindSetup(DataBaseKind.MDB, cfg);
            s.Add("a.name", "이름", false, FindMatch.Contains, true);
            s.Add("a.memo", "메모", false, FindMatch.Contains, false);
            // The config is still empty, so the checks given to Add stay: one checked field.
            s.LoadRecentSetting();
            Assert.Equal(1, s.SelCount());
            s.Fields[0].Checked = false;
            s.Fields[1].Checked = true;
            s.SaveSetting();

            // The same fields are added again with the same defaults; loading then applies the
            // saved checks, so only memo is searched.
            var again = new FindSetup(DataBaseKind.MDB, cfg);
            again.Add("a.name", "이름", false, FindMatch.Contains, true);
            again.Add("a.memo", "메모", false, FindMatch.Contains, false);
            again.LoadRecentSetting();
            Assert.Equal("a.memo LIKE '%x%'", again.GetSQL("x"));
        }
    }
}

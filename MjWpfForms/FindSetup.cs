using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MjLib;
using MjLib.DB;

namespace MjWpfForms
{
    /// <summary>How a search field matches the search text.</summary>
    public enum FindMatch
    {
        /// <summary>field LIKE '%text%'</summary>
        Contains,
        /// <summary>field LIKE 'text%'</summary>
        StartsWith,
        /// <summary>field LIKE '%text'</summary>
        EndsWith,
        /// <summary>field = text (a numeric field only when the text is a number)</summary>
        Equal,
        /// <summary>field = text when the text is a whole number (a code, a barcode); otherwise the field is not searched</summary>
        Number,
        /// <summary>field IN (the comma-separated values)</summary>
        InList,
        /// <summary>every space-separated word is contained</summary>
        AllWords,
        /// <summary>contained, or equal when the text starts with '='</summary>
        EqualOrContains,
    }

    /// <summary>One field the search text can be looked for in.</summary>
    public sealed class FindField
    {
        public string Field, Caption;
        /// <summary>A numeric column: its values are written without quotes.</summary>
        public bool IsNumeric;
        public FindMatch Match;
        public bool Checked;
    }

    /// <summary>The rules of FindSetupWindow (no WPF here): the fields a screen's search text is looked for in, which
    /// of them the user checked (kept through the IConfigManager, one key per field), and the SQL condition they make.</summary>
    public class FindSetup
    {
        readonly DataBaseKind m_kind;
        readonly IConfigManager m_cfg;

        public FindSetup(DataBaseKind kind, IConfigManager cfg)
        {
            m_kind = kind;
            m_cfg = cfg;
        }

        public List<FindField> Fields { get; } = new List<FindField>();

        public void Add(string field, string caption, bool isNumeric, FindMatch match, bool check)
            => Fields.Add(new FindField { Field = field, Caption = caption, IsNumeric = isNumeric, Match = match, Checked = check });

        /// <summary>How many fields are checked.</summary>
        public int SelCount() => Fields.Count(f => f.Checked);

        /// <summary>The checks the user last saved; a field never saved keeps the check it was added with.</summary>
        public void LoadRecentSetting()
        {
            foreach (var f in Fields)
            {
                string v = m_cfg.GetValue(f.Field, f.Checked.ToString());
                f.Checked = v == "1" || string.Equals(v, bool.TrueString, StringComparison.OrdinalIgnoreCase);
            }
        }

        public void SaveSetting()
        {
            foreach (var f in Fields) m_cfg.SetValue(f.Field, f.Checked.ToString());
        }

        /// <summary>The condition for <paramref name="text"/>: the checked fields' conditions joined by OR, for the caller
        /// to put in parentheses after AND. "1=0" when no checked field can hold the text (a word in number fields).</summary>
        public string GetSQL(string text)
        {
            text = (text ?? string.Empty).Trim();
            var parts = Fields.Where(f => f.Checked).Select(f => Condition(f, f.Match, text)).Where(c => c != null).ToList();
            return parts.Count == 0 ? "1=0" : string.Join(" OR ", parts);
        }

        string Condition(FindField f, FindMatch match, string text)
        {
            switch (match)
            {
                case FindMatch.StartsWith: return Like(f, text + "%");
                case FindMatch.EndsWith: return Like(f, "%" + text);
                case FindMatch.Equal: return Equal(f, text);
                case FindMatch.Number: return text.Length > 0 && text.All(char.IsDigit) ? Equal(f, text) : null;
                case FindMatch.InList:
                    var values = text.Split(',').Select(v => v.Trim()).Where(v => v.Length > 0)
                        .Select(v => f.IsNumeric ? Number(v) : Quote(v)).Where(v => v != null).ToList();
                    return values.Count == 0 ? null : f.Field + " IN (" + string.Join(", ", values) + ")";
                case FindMatch.AllWords:
                    var words = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    return words.Length == 0 ? Like(f, "%") : "(" + string.Join(" AND ", words.Select(w => Like(f, "%" + w + "%"))) + ")";
                case FindMatch.EqualOrContains:
                    return text.StartsWith("=") ? Equal(f, text.Substring(1).Trim()) : Condition(f, FindMatch.Contains, text);
                default: return Like(f, "%" + text + "%");
            }
        }

        string Like(FindField f, string pattern) => f.Field + " LIKE " + Quote(pattern);

        string Equal(FindField f, string text)
        {
            string literal = f.IsNumeric ? Number(text) : Quote(text);
            return literal == null ? null : f.Field + " = " + literal;
        }

        static string Number(string text)
        {
            decimal d;
            return decimal.TryParse(text.Replace(",", ""), NumberStyles.Number, CultureInfo.InvariantCulture, out d) ? d.ToString(CultureInfo.InvariantCulture) : null;
        }

        // MySQL reads backslashes in literals as escapes; Access and SQL CE only double the quote.
        string Quote(string s) => "'" + (m_kind == DataBaseKind.MySQL ? s.Replace("\\", "\\\\").Replace("'", "\\'") : s.Replace("'", "''")) + "'";
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace MjLib
{
    /// <summary>A most-recent-first list of entries (such as login IDs) kept in one setting string.</summary>
    public static class RecentListUtil
    {
        const char Separator = ';';
        const int MaxCount = 10;

        public static List<string> LoadList(string saved)
            => (saved ?? "").Split(new[] { Separator }, StringSplitOptions.RemoveEmptyEntries).Take(MaxCount).ToList();

        /// <summary>Puts the entry first (removing an earlier copy) and drops entries beyond the limit.</summary>
        public static void Insert(List<string> list, string item)
        {
            if (list == null || string.IsNullOrWhiteSpace(item)) return;
            item = item.Trim();
            list.RemoveAll(s => string.Equals(s, item, StringComparison.OrdinalIgnoreCase));
            list.Insert(0, item);
            if (list.Count > MaxCount) list.RemoveRange(MaxCount, list.Count - MaxCount);
        }

        public static string GetString(List<string> list) => list == null ? "" : string.Join(Separator.ToString(), list);
    }
}

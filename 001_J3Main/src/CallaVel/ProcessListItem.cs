/*
 * Plain data record for one process list entry: a numeric code, two name strings, a checked flag
 * and a WPF brush.
 */
using System;

namespace CallaVel
{
    public class ProcessListItem
    {
        public int code { get; set; }
        public String name { get; set; }
        public String DisplayName { get; set; }
        public bool IsChecked { get; set; }
        public System.Windows.Media.Brush ContentColor { get; set; }
    }
}

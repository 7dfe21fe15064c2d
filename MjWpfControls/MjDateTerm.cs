/*
 * Lays two MjDateEdit boxes side by side with " ~ " between them and exposes their dates as a
 * from/to term. The preset methods work out both dates from today through DateTerm and pass them
 * to Set.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MjWpfControls
{
    /// <summary>A term of two dates (from ~ to), today ~ today to begin with.</summary>
    public class MjDateTerm : UserControl
    {
        readonly MjDateEdit date1 = new MjDateEdit { Width = 110 }, date2 = new MjDateEdit { Width = 110 };

        public MjDateTerm()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(date1);
            panel.Children.Add(new TextBlock { Text = " ~ ", VerticalAlignment = VerticalAlignment.Center });
            panel.Children.Add(date2);
            Content = panel;
        }

        /// <summary>
        /// A cleared box reads as DateTime.MinValue here, as MjDateEdit.DateTime returns.
        /// </summary>
        public DateTime SelectedDate1 { get => date1.DateTime; set => date1.DateTime = value; }
        public DateTime SelectedDate2 { get => date2.DateTime; set => date2.DateTime = value; }

        /// <summary>The dates as "yyyy-MM-dd", as the callers' SQL writes them.</summary>
        public string Text1 => date1.DateText;
        public string Text2 => date2.DateText;

        public void ToDay() => Set(DateTime.Today, DateTime.Today);
        public void ThisMonth() => Set(DateTerm.ThisMonth(DateTime.Today));
        public void ThisMonthToday() => Set(DateTerm.ThisMonthToday(DateTime.Today));
        public bool IsMoreThenOneYear() => DateTerm.IsMoreThanOneYear(SelectedDate1, SelectedDate2);

        /// <summary>
        /// Hides UserControl.Focus so that focusing the term lands in the start box.
        /// </summary>
        public new bool Focus() => date1.Focus();

        /// <summary>
        /// Only the first two entries are read, as start and end; fewer than two throws
        /// IndexOutOfRangeException.
        /// </summary>
        void Set(params DateTime[] term) { SelectedDate1 = term[0]; SelectedDate2 = term[1]; }
    }
}

using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MjLib
{
    /// <summary>Small helpers the screens call as if they were members of WPF and ADO.NET types.</summary>
    public static class Extensions
    {
        /// <summary>Raises the button's Click, as a mouse click would (shortcut keys call it).</summary>
        public static void PerformClick(this Button button)
        {
            if (button.IsEnabled) button.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent, button));
        }

        /// <summary>Assigns the value only when it differs from the one in the row, so an unchanged row stays unmodified.</summary>
        public static void ChangedAssign(this DataRow row, string column, object value)
        {
            object current = row[column];
            if (Equals(current, value) || (value != null && current.ToString() == value.ToString())) return;
            row[column] = value ?? DBNull.Value;
        }
    }
}

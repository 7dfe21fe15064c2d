using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MjWpfControls
{
    /// <summary>How MjComboBox matches what is typed against the items' shown text.</summary>
    public enum MjTextSearchMode { StartsWith, SimpleEquals }

    /// <summary>A combo box whose SelectedValue (through SelectedValuePath) is the chosen code. With DisplaySearch the
    /// letters typed (within a second of each other) pick the item whose shown text they match, by TextSearchMode.</summary>
    public class MjComboBox : ComboBox
    {
        public static readonly DependencyProperty DisplaySearchProperty = DependencyProperty.Register("DisplaySearch", typeof(bool), typeof(MjComboBox),
            new PropertyMetadata(false, (d, e) => ((MjComboBox)d).IsTextSearchEnabled = !(bool)e.NewValue));
        public static readonly DependencyProperty TextSearchModeProperty = DependencyProperty.Register("TextSearchMode", typeof(MjTextSearchMode), typeof(MjComboBox));

        string typed = string.Empty;
        int lastTyped;

        public bool DisplaySearch { get => (bool)GetValue(DisplaySearchProperty); set => SetValue(DisplaySearchProperty, value); }
        public MjTextSearchMode TextSearchMode { get => (MjTextSearchMode)GetValue(TextSearchModeProperty); set => SetValue(TextSearchModeProperty, value); }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (DisplaySearch && !IsEditable && !string.IsNullOrEmpty(e.Text))
            {
                if (unchecked(Environment.TickCount - lastTyped) > 1000) typed = string.Empty;
                lastTyped = Environment.TickCount;
                typed += e.Text;
                int index = ItemSearch.Find(Items.Cast<object>().Select(TextOf).ToList(), typed, TextSearchMode);
                if (index >= 0) SelectedIndex = index;
                e.Handled = true;
            }
            base.OnPreviewTextInput(e);
        }

        string TextOf(object item)
        {
            if (item is ComboBoxItem cbi) return cbi.Content?.ToString();
            if (item == null || string.IsNullOrEmpty(DisplayMemberPath)) return item?.ToString();
            return TypeDescriptor.GetProperties(item).Find(DisplayMemberPath, false)?.GetValue(item)?.ToString();
        }
    }

    /// <summary>The item a typed text picks (no WPF here).</summary>
    public static class ItemSearch
    {
        /// <summary>Index of the first text that starts with <paramref name="typed"/> (case ignored); SimpleEquals also
        /// ignores spaces and prefers a text equal to what is typed. -1 when none matches.</summary>
        public static int Find(System.Collections.Generic.IList<string> texts, string typed, MjTextSearchMode mode)
        {
            Func<string, string> norm = s => mode == MjTextSearchMode.SimpleEquals ? (s ?? "").Replace(" ", "").ToUpperInvariant() : (s ?? "").ToUpperInvariant();
            string t = norm(typed);
            if (mode == MjTextSearchMode.SimpleEquals)
                for (int i = 0; i < texts.Count; i++) if (norm(texts[i]) == t) return i;
            for (int i = 0; i < texts.Count; i++) if (norm(texts[i]).StartsWith(t, StringComparison.Ordinal)) return i;
            return -1;
        }
    }
}

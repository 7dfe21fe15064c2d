using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace MjWpfControls
{
    /// <summary>A box for a small whole number (an hour, a minute): digits only; the Up/Down keys and the mouse wheel
    /// step it by one, keeping as many digits as it shows ("09" -> "10", "00" stays two digits).</summary>
    public class NumericUpDownTextBox : TextBox
    {
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (!e.Text.All(char.IsDigit)) e.Handled = true;
            base.OnPreviewTextInput(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down) { Step(e.Key == Key.Up ? 1 : -1); e.Handled = true; }
            base.OnPreviewKeyDown(e);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            Step(Math.Sign(e.Delta));
            e.Handled = true;
        }

        void Step(int delta)
        {
            int value;
            int.TryParse(Text, out value);
            Text = Math.Max(0, value + delta).ToString(new string('0', Math.Max(1, Text.Length)));
            CaretIndex = Text.Length;
        }
    }
}

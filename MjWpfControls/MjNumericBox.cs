using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MjWpfControls
{
    /// <summary>A box for a number: takes only number characters, shows the number thousands separated with
    /// DecimalPlaces places (kept within MinValue..MaxValue) once the user leaves it or code sets it, and gives it back as Value.</summary>
    public class MjNumericBox : MjTextBox
    {
        public static readonly DependencyProperty DecimalPlacesProperty = DependencyProperty.Register("DecimalPlaces", typeof(int), typeof(MjNumericBox),
            new PropertyMetadata(0, (d, e) => ((MjNumericBox)d).Reformat(false)));
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(decimal), typeof(MjNumericBox), new PropertyMetadata(decimal.MinValue));
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(decimal), typeof(MjNumericBox), new PropertyMetadata(decimal.MaxValue));

        bool formatting;

        public MjNumericBox()
        {
            TextAlignment = TextAlignment.Right;
            InputMethod.SetIsInputMethodEnabled(this, false);
        }

        public int DecimalPlaces { get => (int)GetValue(DecimalPlacesProperty); set => SetValue(DecimalPlacesProperty, value); }
        public decimal MinValue { get => (decimal)GetValue(MinValueProperty); set => SetValue(MinValueProperty, value); }
        public decimal MaxValue { get => (decimal)GetValue(MaxValueProperty); set => SetValue(MaxValueProperty, value); }

        /// <summary>The number typed (0 when empty).</summary>
        public decimal Value => NumericText.Parse(Text);

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (!e.Text.All(c => NumericText.IsInputChar(c, DecimalPlaces))) e.Handled = true;
            base.OnPreviewTextInput(e);
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            SelectAll();
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            Reformat(true);
            base.OnLostKeyboardFocus(e);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // Text set by code is shown formatted at once; what the user types is formatted when he leaves the box.
            if (!IsKeyboardFocusWithin) Reformat(false);
        }

        // An empty box stays empty unless the user leaves it, then it shows 0.
        void Reformat(bool emptyAsZero)
        {
            if (formatting || (!emptyAsZero && string.IsNullOrWhiteSpace(Text))) return;
            string text = NumericText.Format(NumericText.Clamp(Value, MinValue, MaxValue), DecimalPlaces);
            if (text == Text) return;
            formatting = true;
            Text = text;
            formatting = false;
        }
    }
}

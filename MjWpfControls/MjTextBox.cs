using System.Windows.Controls;
using MjLib;

namespace MjWpfControls
{
    /// <summary>A text box that knows whether the user has changed it since the code last said it was saved.</summary>
    public class MjTextBox : TextBox
    {
        /// <summary>Set when the user edits the text (text set by code while the box has no focus does not count); the code clears it after saving.</summary>
        public bool IsModified { get; set; }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (IsKeyboardFocusWithin) IsModified = true;
            base.OnTextChanged(e);
        }

        /// <summary>True when nothing (or only spaces) is entered; with <paramref name="showMessage"/> it says so and puts the focus here.</summary>
        public bool IsEmptyControl(string caption, bool showMessage)
        {
            if (Text.Trim().Length > 0) return false;
            if (showMessage)
            {
                MsgBox.ShowExclamation(caption + "을(를) 입력하세요.");
                Focus();
            }
            return true;
        }
    }
}

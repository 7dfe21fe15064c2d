/*
 * Wraps the WPF MessageBox so every box has a caption and a chosen icon and button set. Each
 * public method goes through the private Show, which picks the owner or ownerless MessageBox call
 * and fills an empty caption with the product name. The question boxes pass a default result,
 * which selects the button that has the focus when the box opens.
 */
using System.Windows;

namespace MjLib
{
    /// <summary>The programs' message boxes (WPF), captioned with the product name when no caption is given.</summary>
    public static class MsgBox
    {
        /// <summary>
        /// A null or empty caption is replaced by ApplicationDetails.ProductName.
        /// </summary>
        static string Cap(string caption) => string.IsNullOrEmpty(caption) ? ApplicationDetails.ProductName : caption;

        /// <summary>
        /// A null owner gives a box tied to no window; otherwise the owner overload is used. A def
        /// of None leaves the default button to MessageBox.
        /// </summary>
        static MessageBoxResult Show(Window owner, string msg, string caption, MessageBoxButton buttons, MessageBoxImage icon, MessageBoxResult def = MessageBoxResult.None)
            => owner == null ? MessageBox.Show(msg, Cap(caption), buttons, icon, def) : MessageBox.Show(owner, msg, Cap(caption), buttons, icon, def);

        /// <summary>
        /// As an extension on string, the call can be written as "text".ShowInformation().
        /// </summary>
        public static void ShowInformation(this string msg, string caption = "") => Show(null, msg, caption, MessageBoxButton.OK, MessageBoxImage.Information);
        public static void ShowInformation(Window owner, string msg, string caption = "") => Show(owner, msg, caption, MessageBoxButton.OK, MessageBoxImage.Information);
        public static void ShowExclamation(string msg, string caption = "") => Show(null, msg, caption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        public static void ShowExclamation(Window owner, string msg, string caption = "") => Show(owner, msg, caption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        public static void ShowError(string msg, string caption = "") => Show(null, msg, caption, MessageBoxButton.OK, MessageBoxImage.Error);

        /// <summary>Yes/No question; <paramref name="defaultYes"/> false puts the focus on No.</summary>
        public static MessageBoxResult ShowYesNo(string msg, string caption = "", bool defaultYes = true)
            => ShowYesNo(null, msg, caption, defaultYes);
        /// <summary>
        /// The default result sets the focused button, so with defaultYes false, pressing Enter
        /// answers No.
        /// </summary>
        public static MessageBoxResult ShowYesNo(Window owner, string msg, string caption = "", bool defaultYes = true)
            => Show(owner, msg, caption, MessageBoxButton.YesNo, MessageBoxImage.Question, defaultYes ? MessageBoxResult.Yes : MessageBoxResult.No);

        /// <summary>Yes/No/Cancel question; <paramref name="defaultButton"/> 1 Yes, 2 No, 3 Cancel.</summary>
        public static MessageBoxResult ShowYesNoCancel(string msg, string caption = "", int defaultButton = 1)
            => Show(null, msg, caption, MessageBoxButton.YesNoCancel, MessageBoxImage.Question,
                defaultButton == 2 ? MessageBoxResult.No : defaultButton == 3 ? MessageBoxResult.Cancel : MessageBoxResult.Yes);
    }
}

// Stand-in for the maker's postal-code search, which looks addresses up on an online service that is not here:
// the user types the postal code and the address, and they go into the caller's boxes as a found address would.
using System.Windows;
using System.Windows.Controls;

namespace MjWpfForms.ZipCode
{
    public static class ZipCodeFinder
    {
        /// <summary>Fills the postal code and the main address, then puts the focus on the detail address; false when cancelled.</summary>
        public static bool ShowDialog(TextBox zipCode, TextBox addrMain, TextBox addrDetail)
        {
            var w = new Window();
            Dialogs.Setup(w, "우편번호 찾기");
            w.Owner = Dialogs.OwnerOf(zipCode);
            var zip = new TextBox { Text = zipCode.Text, Width = 80, HorizontalAlignment = HorizontalAlignment.Left };
            var addr = new TextBox { Text = addrMain.Text, Width = 320 };
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = "우편번호" });
            panel.Children.Add(zip);
            panel.Children.Add(new TextBlock { Text = "주소", Margin = new Thickness(0, 8, 0, 0) });
            panel.Children.Add(addr);
            panel.Children.Add(Dialogs.OkCancel(w));
            w.Content = panel;
            w.Loaded += (s, e) => zip.Focus();
            if (w.ShowDialog() != true) return false;
            zipCode.Text = zip.Text.Trim();
            addrMain.Text = addr.Text.Trim();
            addrDetail.Focus();
            return true;
        }
    }
}

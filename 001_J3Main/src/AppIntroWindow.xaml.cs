/*
 * Shows an introductory window and, when it closes, saves whether its skip checkbox was ticked to
 * the application settings.
 */
using System.ComponentModel;
using System.Windows;

namespace J3Main
{
    /// <summary>
    /// AppIntroWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class AppIntroWindow : Window
    {
        public AppIntroWindow()
        {
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // IsChecked is a nullable bool, so an unset checkbox is saved as false.
            J3Main.Properties.Settings.Default.AppIntroSkip = this.chkSkip.IsChecked == true;
            // Saving at close persists the choice for the next launch.
            J3Main.Properties.Settings.Default.Save();
        }
    }
}

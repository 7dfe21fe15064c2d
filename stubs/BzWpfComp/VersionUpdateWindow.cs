// Stand-in for BzWpfComp's VersionUpdateWindow, written from Modules/AppUpdate.cs: the updater that fetches the named
// setup program from the maker's update server and runs it. No update server can be had here: the window says so
// and closes with false, so the program goes on with the version it has.
using System.Windows;

namespace BzWpfComp
{
    public class VersionUpdateWindow : Window
    {
        public VersionUpdateWindow(string appName)
        {
            Title = appName;
            Loaded += (s, e) =>
            {
                MessageBox.Show(this, "업데이트 서버에 연결할 수 없습니다.", appName);
                DialogResult = false;
            };
        }
    }
}

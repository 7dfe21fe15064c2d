// Stand-in: the maker's remote-support launcher (원격지원), an outside service that is not rebuilt here.
// It only tells the user that remote support is not available in this build.
using System.Windows;
using MjLib;

namespace J3Main
{
    static class ElvevanFunc
    {
        /// <summary>원격지원 연결</summary>
        public static void GoRemoteAS()
        {
            MessageBox.Show("원격지원 서비스를 사용할 수 없습니다.", ApplicationDetails.ProductName);
        }
    }
}

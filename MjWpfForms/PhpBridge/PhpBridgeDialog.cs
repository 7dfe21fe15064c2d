// Stand-in for the maker's point service (a web bridge to its billing server for the e-tax invoice points),
// which is not here: every lookup fails as when the server does not answer, so issuing stops with the
// callers' own message. No expiry date or balance is made up.
using System.Windows;

namespace MjWpfForms.PhpBridge
{
    public static class PhpBridgeDialog
    {
        /// <summary>The expiry date of the user's points; false (and "") when the service cannot be reached.</summary>
        public static bool GetExpireDate(Window owner, string userId, out string expireDate, bool showProgress = true)
        {
            expireDate = string.Empty;
            return false;
        }

        /// <summary>The user's remaining points; false (and 0) when the service cannot be reached.</summary>
        public static bool GetCurTotalPoint(Window owner, string userId, out long totalPoint, bool showProgress = true)
        {
            totalPoint = 0;
            return false;
        }
    }
}

using System.Windows;
using Outlook2CRMPlugin.ESCRM;

namespace Outlook2CRMPlugin
{
    /// <summary>
    /// The logged-in session and the message boxes the windows share.
    /// </summary>
    public static class Shared
    {
        #region Session

        /// <summary>
        /// The service's user id, null until a login succeeds.
        /// </summary>
        public static string OBNOVOUserId { get; set; }
        public static Outlook_UserInfo UserInfo { get; set; }

        #endregion

        #region Messages

        public static void Alert(string title, string message, MessageBoxImage image)
        {
            MessageBox.Show(message, title, MessageBoxButton.OK, image);
        }

        /// <summary>
        /// True when the user answers Yes.
        /// </summary>
        public static bool Confirm(string title, string message)
        {
            return MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        #endregion
    }
}

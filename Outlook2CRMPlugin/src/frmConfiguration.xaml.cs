/*
 * Shows the stored username, password, auto-login flag and database choice, and writes them back
 * on save. The password is stored as Base64 of bytes protected with the Windows data protection
 * API for the current user. UnprotectPassword returns the stored text unchanged when it is not
 * Base64 or cannot be decrypted. The database list maps index 0 to "live", 1 to "" (sandbox) and 2
 * to "debug", and the debug entry is kept only while a debugger is attached. Saving clears
 * Shared.OBNOVOUserId, so the next screen that needs the id logs in again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Security.Cryptography;
using System.Text;

namespace Outlook2CRMPlugin
{
    /// <summary>
    /// Interaction logic for frmConfiguration.xaml
    /// </summary>
    public partial class frmConfiguration : Window
    {
        public frmConfiguration()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtUsername.Text = Settings.GetSetting("username");
            txtPassword.Password = UnprotectPassword(Settings.GetSetting("password"));
            cbAutoLogin.IsChecked = Settings.GetSetting("autologin") == "true";

            // Default database is set to live
            if (txtUsername.Text == "" && Settings.GetSetting("database") == "")
                Settings.SetSetting("database", "live");

            if (System.Diagnostics.Debugger.IsAttached)
            {
                // Example: "debug" selects index 2, "live" index 0, and any other value (such as
                // "") index 1.
                selDatabase.SelectedIndex = Settings.GetSetting("database") == "live" ? 0 : Settings.GetSetting("database") == "debug" ? 2 : 1;
            }
            else
            {
                // Without a debugger the debug entry is removed, so a stored "debug" is reset to
                // "" (sandbox) before the index is chosen.
                if (Settings.GetSetting("database") == "debug")
                    Settings.SetSetting("database", "");

                // If debug isn't running, there's no option for debug database
                selDatabase.Items.RemoveAt(2);
                selDatabase.SelectedIndex = Settings.GetSetting("database") == "live" ? 0 : 1;
            }
        }

        private void cmdSave_Click(object sender, EventArgs e)
        {
            // The username write decides the outcome: if it fails, nothing else is written and the
            // form stays open with an error.
            if (Settings.SetSetting("username", txtUsername.Text))
            {
                Settings.SetSetting("password", ProtectPassword(txtPassword.Password));
                Settings.SetSetting("autologin", cbAutoLogin.IsChecked == true ? "true" : "");
                // The inverse of the Loaded mapping: index 1 stores the empty string, which
                // CRMService treats as sandbox.
                Settings.SetSetting("database", selDatabase.SelectedIndex == 0 ? "live" : selDatabase.SelectedIndex == 1 ? "" : "debug");

                // force login in other contact screens
                Shared.OBNOVOUserId = null;

                Close();
            }
            else
            {
                Shared.Alert("Fejl!", "Det var ikke muligt at gemme dine indstilliger.\r\n\r\nKontroller at der er angivet skriverettigheder.", MessageBoxImage.Error);
            }
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private static string ProtectPassword(string password)
        {
            if (string.IsNullOrEmpty(password))
                return password;
            // No extra entropy is passed, so the same Windows user can decrypt the value with null
            // entropy.
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Returning the input on FormatException or CryptographicException lets a value that is
        /// not Base64, or cannot be decrypted, still fill the password box.
        /// </summary>
        private static string UnprotectPassword(string stored)
        {
            if (string.IsNullOrEmpty(stored))
                return stored;
            try
            {
                byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch (FormatException)
            {
                return stored;
            }
            catch (CryptographicException)
            {
                return stored;
            }
        }

    }
}

/*
 * Logs the user in, either from stored credentials when auto-login is on or from typed input.
 * Login disables the inputs, saves the auto-login flag and, if it is set, the username and
 * protected password. It then calls CRMService.Login on a new thread. _Login turns any exception
 * into a null result. OnLoginCompleted moves back to the UI thread: a non-null id goes into
 * Shared.OBNOVOUserId and closes the window, while null re-enables the form and shows an error.
 * The window title gets a suffix for the debug and sandbox databases.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Threading;
using System.Security.Cryptography;
using System.Text;

namespace Outlook2CRMPlugin
{
    /// <summary>
    /// Interaction logic for frmLogin.xaml
    /// </summary>
    public partial class frmLogin : Window
    {
        public frmLogin()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtUsername.Text = Settings.GetSetting("username");

            // dont show config window on loading - default set to live
            if (txtUsername.Text == "" && Settings.GetSetting("database") == "")
                Settings.SetSetting("database", "live");

            // Read login info
            string autoLogin = Settings.GetSetting("autologin");
            string username = Settings.GetSetting("username");
            string password = UnprotectPassword(Settings.GetSetting("password"));

            // Automatic login
            if (autoLogin == "true" && username != "" && password != "")
            {
                cbAutoLogin.IsChecked = true;
                txtPassword.Password = password;

                // login
                Login();
            }
            else txtUsername.Focus();

            // Example: "live" adds nothing, "debug" adds " (Debug)", and "" or any other value
            // adds " (Sandkasse)".
            Title += Settings.GetSetting("database") == "live" ? "" : Settings.GetSetting("database") == "debug" ? " (Debug)" : " (Sandkasse)";
        }

        private void TextBlock_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Marking Return as handled keeps the key from reaching the focused control after
                // Login starts.
                e.Handled = true;
                Login();
            }

            // The login button flashes only while both fields hold text.
            cmdLogin.Flashing = txtPassword.Password.Length > 0 && txtUsername.Text.Length > 0;
        }

        private void cmdLogin_Click(object sender, EventArgs e)
        {
            Login();
        }

        private void Login()
        {
            // No username
            if (txtUsername.Text == "" || txtPassword.Password == "")
            {
                MessageBox.Show("Indtaste både brugernavn og password, for at logge ind", "Indtast brugernavn og password", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                loginBusy.ShowBusy();
                cmdLogin.Enabled = false;
                txtUsername.IsEnabled = false;
                txtPassword.IsEnabled = false;

                // The login starts only if the auto-login flag can be written; otherwise the form
                // is unlocked again and an error is shown.
                if (Settings.SetSetting("autologin", cbAutoLogin.IsChecked == true ? "true" : ""))
                {
                    if (cbAutoLogin.IsChecked == true)
                    {
                        Settings.SetSetting("username", txtUsername.Text);
                        // The password is saved in protected form, which Window_Loaded decrypts on
                        // the next start.
                        Settings.SetSetting("password", cbAutoLogin.IsChecked == true ? ProtectPassword(txtPassword.Password) : "");
                    }

                    // The values are copied to locals because WPF controls may only be read on the
                    // UI thread, and _Login runs on another thread.
                    string username = txtUsername.Text;
                    string password = txtPassword.Password;

                    Thread loginThread = new Thread(() => { _Login(username, password); });
                    loginThread.Start();
                }
                else 
                {
                    Shared.Alert("Fejl!", "Det var ikke muligt at gemme dine indstilliger.\r\n\r\nKontroller at der er angivet skriverettigheder.", MessageBoxImage.Error);
                    loginBusy.HideBusy();
                    cmdLogin.Enabled = true;
                    txtUsername.IsEnabled = true;
                    txtPassword.IsEnabled = true;
                }

            }
        }

        /// <summary>
        /// Runs on the background thread. Any exception, including a network failure, ends up as
        /// the same null result as a rejected login.
        /// </summary>
        private void _Login(string username, string password)
        {
            try
            {
                CRMService crmService = new CRMService();

                string response = crmService.Login(username, password);
                OnLoginCompleted(response);
            }
            catch (Exception)
            {
                OnLoginCompleted(null);
            }
        }

        private void OnLoginCompleted(string UserId)
        {
            // Thread check
            if (!this.Dispatcher.CheckAccess())
            {
                // Invoke blocks the background thread until the method has run again on the UI
                // thread, where CheckAccess is true.
                this.Dispatcher.Invoke(new Action(() => { OnLoginCompleted(UserId); }));
            }
            else
            {
                if (UserId != null)
                {
                    // CRMService's other calls send this id with each request.
                    Shared.OBNOVOUserId = UserId;

                    Close();
                }
                else
                {
                    // Only the password is cleared on failure, so the user can retype it while the
                    // username stays filled in.
                    txtPassword.Password = "";
                    loginBusy.HideBusy();
                    cmdLogin.Enabled = true;
                    txtUsername.IsEnabled = true;
                    txtPassword.IsEnabled = true;
                    MessageBox.Show("Der opstod desværre en fejl under dit login!\r\n\r\nFejlen kan skyldes:\r\n\r\n\t- Forkert brugernavn eller password\r\n\t- Dit password er udløbet og skal fornyes via CRM Systemet\r\n\r\nPrøv venligst igen.", "Fejl i login!", MessageBoxButton.OK, MessageBoxImage.Error);
                    txtPassword.Focus();
                }
            }
        }

        private void cmdLogin_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private static string ProtectPassword(string password)
        {
            if (string.IsNullOrEmpty(password))
                return password;
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Same fallback as in the configuration window: text that is not Base64 or cannot be
        /// decrypted is returned unchanged.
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

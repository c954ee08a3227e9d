using System;
using Microsoft.Win32;

namespace Outlook2CRMPlugin
{
    /// <summary>
    /// Per Windows user settings, kept in the current user's registry.
    /// </summary>
    public static class Settings
    {
        private const string KeyPath = @"Software\Outlook2CRM";

        /// <summary>
        /// An unset name reads "".
        /// </summary>
        public static string GetSetting(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath))
            {
                return key == null ? "" : key.GetValue(name, "").ToString();
            }
        }

        /// <summary>
        /// False when the value could not be written.
        /// </summary>
        public static bool SetSetting(string name, string value)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
                {
                    key.SetValue(name, value ?? "");
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

using Microsoft.Win32;

namespace Weibo
{
    /// <summary>
    /// The program's values under HKEY_CURRENT_USER\Software\Weibo.
    /// </summary>
    public class Regedit
    {
        private const string keyPath = @"Software\Weibo";

        /// <summary>
        /// A missing key or value reads as "".
        /// </summary>
        public string ReadRegeditKeyToString(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath))
            {
                return key?.GetValue(name)?.ToString() ?? "";
            }
        }

        public void WriteRegeditKey(string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
            {
                key.SetValue(name, value);
            }
        }
    }
}

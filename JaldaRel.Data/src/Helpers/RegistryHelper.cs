using Microsoft.Win32;

namespace JaldaRel.Data.Helpers {
    public static class RegistryHelper {
        /// <summary>
        /// Reads a value as a string; null when the key or the value is missing
        /// </summary>
        public static string ReadRegistry(RegistryKey rootKey, string subKey, string valueName) {
            using (var key = rootKey.OpenSubKey(subKey)) {
                var value = key == null ? null : key.GetValue(valueName);
                return value == null ? null : value.ToString();
            }
        }
    }
}

using JaldaRel.Data.Helpers;

namespace JaldaRel.Data.Classes {
    /// <summary>
    /// A PST/OST file selected for merging
    /// </summary>
    public class PstInfo {
        public string Path { get; set; }

        /// <summary>
        /// Password of the file, encrypted by PasswordEncryption with the callers' key
        /// </summary>
        public string EncryptedPassword { get; set; }

        public string DecryptedPassword {
            get {
                return string.IsNullOrEmpty(EncryptedPassword) ? EncryptedPassword : PasswordEncryption.Decrypt(EncryptedPassword, "ENCRYPTION_PASSWORD_PLACEHOLDER");
            }
        }

        /// <summary>
        /// Folder that SeparateStructure inserts above this file's folders in the destination
        /// </summary>
        public string SeparateStructureFolder { get; set; }
    }
}

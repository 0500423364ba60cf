using System;

namespace JaldaRel.Data.CustomExceptions {
    /// <summary>
    /// Logon to a store failed; the flags are read from the failure's message.
    /// </summary>
    public class StoreLogonException : Exception {
        public StoreLogonException(string message, string path) : base(message) {
            StorePath = path;
        }

        public string StorePath { get; private set; }

        public bool PasswordProtected {
            get { return Message.IndexOf("password", StringComparison.OrdinalIgnoreCase) >= 0; }
        }

        public bool PermissionDenied {
            get { return Message.IndexOf("access is denied", StringComparison.OrdinalIgnoreCase) >= 0; }
        }
    }
}

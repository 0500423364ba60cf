/*
 * Encrypts and decrypts strings with AES, deriving both key and IV from the key string by PBKDF2
 * with a fixed salt, so Decrypt needs only the same key string and equal inputs give equal Base64
 * output.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace JaldaRel.Data.Helpers {
    /// <summary>
    /// AES encryption of passwords, keyed by a key string; the cipher text is Base64.
    /// </summary>
    public static class PasswordEncryption {
        /// <summary>
        /// Fixed salt: changing it makes every stored cipher text undecryptable.
        /// </summary>
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("JaldaRel.Data.PasswordEncryption");

        public static string Encrypt(string plainText, string key) {
            using (var aes = CreateAes(key))
            using (var output = new MemoryStream()) {
                // The CryptoStream is disposed before ToArray so that the final padded block is
                // flushed into output.
                using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write)) {
                    var bytes = Encoding.UTF8.GetBytes(plainText);
                    crypto.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static string Decrypt(string cipherText, string key) {
            using (var aes = CreateAes(key))
            using (var input = new MemoryStream(Convert.FromBase64String(cipherText)))
            using (var crypto = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read))
            using (var reader = new StreamReader(crypto, Encoding.UTF8)) {
                return reader.ReadToEnd();
            }
        }

        private static Aes CreateAes(string key) {
            var aes = Aes.Create();
            // One derived byte stream supplies both: the first 32 bytes make an AES-256 key and
            // the next 16 the IV.
            using (var derived = new Rfc2898DeriveBytes(key, Salt, 10000)) {
                aes.Key = derived.GetBytes(32);
                aes.IV = derived.GetBytes(16);
            }
            return aes;
        }
    }
}

using System;
using System.Security.Cryptography;
using System.Text;

namespace Helpers.CyrptoService
{
    /// <summary>
    /// Encrypts short texts, such as the stored password, with a key kept on this computer.
    /// </summary>
    public interface ICryptoService
    {
        /// <summary>
        /// Returns Base64 text.
        /// </summary>
        string Encrypt(string text);
        string Decrypt(string encryptedText);
        /// <summary>
        /// Removes the key, so what it encrypted can no longer be read.
        /// </summary>
        void DeleteKeyFromContainer();
    }

    /// <summary>
    /// RSA with the key in a named key container of the current user.
    /// </summary>
    public class CryptoService : ICryptoService
    {
        private const string KeyContainerName = "CommunicatorKeyContainer";

        private static RSACryptoServiceProvider OpenKey()
        {
            return new RSACryptoServiceProvider(new CspParameters { KeyContainerName = KeyContainerName });
        }

        public string Encrypt(string text)
        {
            using (var rsa = OpenKey())
            {
                return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(text), true));
            }
        }

        public string Decrypt(string encryptedText)
        {
            using (var rsa = OpenKey())
            {
                return Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(encryptedText), true));
            }
        }

        public void DeleteKeyFromContainer()
        {
            using (var rsa = OpenKey())
            {
                rsa.PersistKeyInCsp = false;
                rsa.Clear();
            }
        }
    }
}

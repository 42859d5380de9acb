using System;
using System.Security.Cryptography;
using System.Text;

namespace Dazzle.BaseClassLibrary
{
    /// <summary>
    /// Whose key protects the data: the current user's or the machine's.
    /// </summary>
    public enum ProtectionMode
    {
        CurrentUser,
        LocalMachine
    }

    public interface ICryptography
    {
        /// <summary>
        /// Protects the text; returns base64.
        /// </summary>
        string Encrypt(string data, byte[] entropy);

        /// <summary>
        /// Reverses Encrypt.
        /// </summary>
        string Decrypt(string data, byte[] entropy);

        byte[] GenerateEntropy(string first, string second);

        /// <summary>
        /// Decrypt with the entropy made from the key alone.
        /// </summary>
        string DecryptV2(string key, string data);
    }

    /// <summary>
    /// ICryptography over the system's data protection (DPAPI).
    /// </summary>
    public class Cryptography : ICryptography
    {
        private readonly DataProtectionScope _scope;

        public Cryptography(ProtectionMode mode)
        {
            _scope = mode == ProtectionMode.LocalMachine ? DataProtectionScope.LocalMachine : DataProtectionScope.CurrentUser;
        }

        public string Encrypt(string data, byte[] entropy)
        {
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(data), entropy, _scope));
        }

        public string Decrypt(string data, byte[] entropy)
        {
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(data), entropy, _scope));
        }

        public byte[] GenerateEntropy(string first, string second)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes((first ?? string.Empty).ToLowerInvariant() + "|" + second));
            }
        }

        public string DecryptV2(string key, string data)
        {
            return Decrypt(data, GenerateEntropy(key, string.Empty));
        }
    }
}

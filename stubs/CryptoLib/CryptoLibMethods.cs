// Stands in for the native crypto library's managed wrapper (CryptoLibMethods): the device's endpoint key pair.
// The RSA key pair is made once and kept, protected for the current user (DPAPI where there is one), in
// %LOCALAPPDATA%/Obrotro/CryptoLib/endpoint.key; its key id is "CtxEndpointKey-<device guid>".
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Dazzle.BaseClassLibrary
{
    /// <summary>
    /// A public key as a JSON Web Key.
    /// </summary>
    public class JsonWebKey
    {
        public string kty { get; set; }
        public string kid { get; set; }
        public string use { get; set; }
        public string alg { get; set; }
        public string n { get; set; }
        public string e { get; set; }
    }

    public static class CryptoLibMethods
    {
        private static readonly string KeyFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obrotro", "CryptoLib", "endpoint.key");

        /// <summary>
        /// The device's public key, the key pair made on first use; null when it cannot be kept.
        /// </summary>
        public static JsonWebKey GetPublicKey()
        {
            try
            {
                string kid;
                RSAParameters key;
                using (var rsa = new RSACryptoServiceProvider(2048))
                {
                    if (File.Exists(KeyFile))
                    {
                        string[] parts = Encoding.UTF8.GetString(Unprotect(File.ReadAllBytes(KeyFile))).Split('\n');
                        kid = parts[0];
                        rsa.FromXmlString(parts[1]);
                    }
                    else
                    {
                        kid = "CtxEndpointKey-" + Guid.NewGuid();
                        Directory.CreateDirectory(Path.GetDirectoryName(KeyFile));
                        File.WriteAllBytes(KeyFile, Protect(Encoding.UTF8.GetBytes(kid + "\n" + rsa.ToXmlString(true))));
                    }
                    key = rsa.ExportParameters(false);
                }
                return new JsonWebKey { kty = "RSA", kid = kid, use = "sig", alg = "RS256", n = Base64Url(key.Modulus), e = Base64Url(key.Exponent) };
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string Base64Url(byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static byte[] Protect(byte[] data)
        {
            try
            {
                return ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser);
            }
            catch (Exception)
            {
                return data;
            }
        }

        private static byte[] Unprotect(byte[] data)
        {
            try
            {
                return ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser);
            }
            catch (Exception)
            {
                return data;
            }
        }
    }
}

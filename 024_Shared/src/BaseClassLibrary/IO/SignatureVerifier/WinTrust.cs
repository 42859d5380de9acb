using System;
using System.Security.Cryptography.X509Certificates;

namespace Dazzle.BaseClassLibrary.IO.SignatureVerifier
{
    /// <summary>
    /// Authenticode checks of files.
    /// </summary>
    public static class WinTrust
    {
        /// <summary>
        /// True when the file carries a signature whose certificate chains to a trusted root.
        /// </summary>
        public static bool VerifyEmbeddedSignature(string filePath)
        {
            return SignerOf(filePath) != null;
        }

        /// <summary>
        /// Catalog-signed system files are checked the same way: a file with no signature of
        /// its own fails.
        /// </summary>
        public static bool VerifyCatalogSignature(string filePath)
        {
            return VerifyEmbeddedSignature(filePath);
        }

        /// <summary>
        /// The trusted signer certificate of the file, or null.
        /// </summary>
        internal static X509Certificate2 SignerOf(string filePath)
        {
            try
            {
                var certificate = new X509Certificate2(X509Certificate.CreateFromSignedFile(filePath));
                using (var chain = new X509Chain())
                {
                    return chain.Build(certificate) ? certificate : null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Whose signatures are accepted.
    /// </summary>
    public enum SignatureVerificationEntity
    {
        Obrotro,
        Microsoft,
        Both
    }

    public class FileSignatureVerifier
    {
        private readonly string _filePath;
        private readonly SignatureVerificationEntity _entity;

        private FileSignatureVerifier(string filePath, SignatureVerificationEntity entity)
        {
            _filePath = filePath;
            _entity = entity;
        }

        public static FileSignatureVerifier GetFileSignatureVerifier(string filePath, SignatureVerificationEntity entity)
        {
            return new FileSignatureVerifier(filePath, entity);
        }

        /// <summary>
        /// True when the file has a trusted signature from an accepted publisher.
        /// </summary>
        public bool IsObrotroOrMicrosoftSigned()
        {
            X509Certificate2 signer = WinTrust.SignerOf(_filePath);
            if (signer == null)
            {
                return false;
            }
            string publisher = signer.GetNameInfo(X509NameType.SimpleName, false) ?? string.Empty;
            bool obrotro = publisher.StartsWith("Obrotro", StringComparison.OrdinalIgnoreCase);
            bool microsoft = publisher.StartsWith("Microsoft", StringComparison.OrdinalIgnoreCase);
            return _entity == SignatureVerificationEntity.Obrotro ? obrotro : _entity == SignatureVerificationEntity.Microsoft ? microsoft : obrotro || microsoft;
        }
    }
}

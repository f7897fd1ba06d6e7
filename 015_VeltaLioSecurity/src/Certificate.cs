/*
 * Loads an X.509 certificate from an assembly's embedded resource. It also checks that a child
 * certificate builds a chain through a supplied set of certificates. Chain checking uses the
 * supplied set as an extra store, and passes only if each supplied certificate's public key
 * appears among the built chain's elements.
 */
using System.Linq;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace VeltaLio.Security
{
    public static class CertificateStore
    {
        /// <summary>
        /// Returns true only when Build succeeds and every certificate in certs matches some chain
        /// element. An empty certs collection passes as soon as the chain builds.
        /// </summary>
        public static bool VerifyIssuerCertificateChain(X509Certificate2Collection certs, X509Certificate2 childCertificate)
        {
            using (var chain = new X509Chain())
            {
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                // AllowUnknownCertificateAuthority lets Build succeed when the root is known only
                // from certs and not from the machine trust store.
                chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
                chain.ChainPolicy.VerificationTime = System.DateTime.Now;

                // Build can take intermediates and the root from certs, not just from system
                // stores.
                chain.ChainPolicy.ExtraStore.AddRange(certs);

                bool chainBuilt = chain.Build(childCertificate);
                if (!chainBuilt)
                    return false;

                foreach (var cert in certs)
                {
                    // Elements are matched by raw public-key bytes, not by thumbprint. A different
                    // certificate carrying the same key therefore counts as a match.
                    bool trustedRootCert = chain.ChainElements.Cast<X509ChainElement>().Any(x => x.Certificate.GetPublicKey().SequenceEqual(cert.GetPublicKey()));
                    if (!trustedRootCert)
                        return false;
                }
            }

            return true;
        }

        public static X509Certificate2 GetX509Certificate(Assembly assembly, string resourceName)
        {
            if (assembly is null || string.IsNullOrEmpty(resourceName))
                return null;

            // Single throws InvalidOperationException, not null, when no resource name or more
            // than one matches case-insensitively.
            var fullResouceName = assembly.GetManifestResourceNames().Single(str => str.Equals(resourceName, System.StringComparison.InvariantCultureIgnoreCase));
            if (string.IsNullOrEmpty(fullResouceName))
                return null;

            using (Stream stream = assembly.GetManifestResourceStream(fullResouceName))
            {
                if (stream is null)
                    return null;

                using (var binaryReader = new BinaryReader(stream))
                {
                    // The whole resource is read in one call and passed to the X509Certificate2
                    // byte-array constructor.
                    return new X509Certificate2(binaryReader.ReadBytes((int)stream.Length));
                }
            }
        }
    }

    public enum CertificateFileFormat
    {
        DER,
        PKCS7
    }
}

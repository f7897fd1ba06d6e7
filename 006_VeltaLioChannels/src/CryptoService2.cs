/*
 * Wraps the shared security crypto service with the fixed algorithm choices the channel layer
 * uses: SHA256 signatures, HMACSHA256 hashes, public-key encryption, and AES in CBC mode with
 * PKCS7 padding. Callers get a 32-byte value from GeneratetKey and a 16-byte value from
 * GenerateRandom, then pass that same pair into both the matching encrypt and decrypt calls.
 */
using System.Linq;
using System.Security.Cryptography;
using VeltaLio.Security;
using VeltaLio.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using VeltaLio.Channels.AnchorChannel;

namespace VeltaLio.Channels
{
    internal static class CryptoService2
    {
        internal static bool VerifySignature(AsymmetricAlgorithm publickey, byte[] data, byte[] random,  byte[] signature )
        {
            // The random bytes go both before and after the data, so the signer must have signed
            // exactly random + data + random or verification fails.
            var dataToSign = random.Concat(data).Concat(random);
            return VeltaLio.Security.CryptoService.VerifySignature(publickey, "SHA256", dataToSign.ToArray(),signature);
        }
        internal static bool VerifyHash(byte[] data,byte[] hash, byte[] random)
        {
            return VeltaLio.Security.CryptoService.VerifyHash("HMACSHA256",data, hash,random);
        }
        internal static byte[] ComputeHash(byte[] data, byte[] random)
        {
            return VeltaLio.Security.CryptoService.ComputeHash("HMACSHA256", data, random);
        }
        internal static byte[] Encrypt(AsymmetricAlgorithm publickey, byte[] data)
        {
            return VeltaLio.Security.CryptoService.Encrypt(publickey, data);
        }

        internal static byte[] GeneratetKey()
        {
            return VeltaLio.Security.CryptoService.GenerateRandom(32);
        }

        internal static byte[] GenerateRandom()
        {
            return VeltaLio.Security.CryptoService.GenerateRandom(16);
        }

        /// <summary>
        /// A 16-byte random matches the AES block size expected in CBC mode; Decrypt must receive
        /// the identical key and random to recover the data.
        /// </summary>
        internal static byte[] Encrypt(byte[] data, byte[] key, byte[] random)
        {
            return VeltaLio.Security.CryptoService.Encrypt("Aes", CipherMode.CBC, PaddingMode.PKCS7, data, key, random);
        }

        internal static byte[] Decrypt(byte[] encryptedData, byte[] key, byte[] random)
        {
            return VeltaLio.Security.CryptoService.Decrypt("Aes", CipherMode.CBC, PaddingMode.PKCS7, encryptedData, key, random);
        }
    }
}

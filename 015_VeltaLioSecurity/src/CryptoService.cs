/*
 * Static helpers wrap .NET cryptography: RSA encryption, decryption, signing and verification,
 * symmetric encryption through a CryptoStream, plain and keyed hashes, random bytes and numeric
 * PINs. Algorithm names from AlgorithmNames go through private factories that create concrete
 * instances, and unlisted names throw NotSupportedException. Asymmetric methods cast the given key
 * to RSA. Nothing is shared between calls: each method creates and disposes its own algorithm
 * object.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace VeltaLio.Security
{
    public static class CryptoService
    {
        /// <summary>
        /// The digits GeneratePIN draws from; its length of 10 is the modulus applied to each
        /// random byte.
        /// </summary>
        private const string PinChars = "0123456789";

        #region Encrypt/Decrypt

        /// <summary>
        /// Uses PKCS#1 v1.5 padding; Decrypt must use the same padding.
        /// </summary>
        public static byte[] Encrypt(AsymmetricAlgorithm key, byte[] data)
        {
            return Encrypt(key, RSAEncryptionPadding.Pkcs1, data);
        }

        public static byte[] Encrypt(AsymmetricAlgorithm key, RSAEncryptionPadding padding, byte[] data)
        {
            // A key that is not RSA leaves rsa null, and the call below then throws
            // NullReferenceException.
            var rsa = key as RSA;
            return rsa.Encrypt(data, padding);
        }

        /// <summary>
        /// key and iv must suit the algorithm; for Aes that means a 16, 24 or 32 byte key and a 16
        /// byte IV, and the setters throw otherwise.
        /// </summary>
        public static byte[] Encrypt(string algName, CipherMode mode, PaddingMode padding, byte[] data, byte[] key, byte[] iv)
        {
            using (var alg = CreateSymmetricAlgorithm(algName))
            {
                alg.Mode = mode;
                alg.Padding = padding;
                alg.Key = key;
                alg.IV = iv;

                var encryptor = alg.CreateEncryptor(alg.Key, alg.IV);
                using (var memoryStream = new MemoryStream())
                using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(data, 0, data.Length);
                    // FlushFinalBlock writes the last padded block, and reading memoryStream
                    // before it would lose that block. With Aes and PKCS7, 20 input bytes give 32
                    // output bytes.
                    cryptoStream.FlushFinalBlock();
                    return memoryStream.ToArray();
                }
            }
        }

        public static byte[] Decrypt(AsymmetricAlgorithm key, byte[] encryptedData)
        {
            return Decrypt(key, RSAEncryptionPadding.Pkcs1, encryptedData);
        }

        public static byte[] Decrypt(AsymmetricAlgorithm key, RSAEncryptionPadding padding, byte[] encryptedData)
        {
            var rsa = key as RSA;
            return rsa.Decrypt(encryptedData, padding);
        }

        /// <summary>
        /// Mode, padding, key and iv must equal those used to encrypt. When the padding found after
        /// decryption is malformed, FlushFinalBlock throws CryptographicException. The catch
        /// rethrows with the original stack trace, so callers see the same exception they would
        /// without it.
        /// </summary>
        public static byte[] Decrypt(string algName, CipherMode mode, PaddingMode padding, byte[] encryptedData, byte[] key, byte[] iv)
        {
            byte[] plaintext = null;
            try
            {
                using (var alg = CreateSymmetricAlgorithm(algName))
                {
                    alg.Mode = mode;
                    alg.Padding = padding;
                    alg.Key = key;
                    alg.IV = iv;

                    var encryptor = alg.CreateDecryptor(alg.Key, alg.IV);
                    using (var memoryStream = new MemoryStream())
                    using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(encryptedData, 0, encryptedData.Length);
                        cryptoStream.FlushFinalBlock();
                        plaintext = memoryStream.ToArray();
                    }
                    return plaintext;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        #region Sign/Verify

        public static byte[] Sign(AsymmetricAlgorithm key, string hashName, byte[] data)
        {
            // hashName is wrapped as given, e.g. "SHA256", and signing uses PKCS#1 v1.5 padding.
            return Sign(key, new HashAlgorithmName(hashName), RSASignaturePadding.Pkcs1, data);
        }

        public static byte[] Sign(AsymmetricAlgorithm key, HashAlgorithmName hashName, RSASignaturePadding padding, byte[] data)
        {
            var rsa = key as RSA;
            return rsa.SignData(data, hashName, padding);
        }

        public static bool VerifySignature(AsymmetricAlgorithm publickey, string hashName, byte[] data, byte[] signature, byte[] random)
        {
            // random is placed both before and after data. With random [r1, r2] and data [d], the
            // signature is checked over [r1, r2, d, r1, r2], so the signer must have signed that
            // same layout.
            var dataHashed = random.Concat(data).Concat(random).ToArray();

            return VerifySignature(publickey, hashName, dataHashed, signature);
        }

        public static bool VerifySignature(AsymmetricAlgorithm key, string hashName, byte[] data, byte[] signature)
        {
            return VerifySignature(key, new HashAlgorithmName(hashName), RSASignaturePadding.Pkcs1, data, signature);
        }

        public static bool VerifySignature(AsymmetricAlgorithm key, HashAlgorithmName hashName, RSASignaturePadding padding, byte[] data, byte[] signature)
        {
            var rsa = key as RSA;
            // A key that is not RSA yields false here rather than an exception.
            return rsa?.VerifyData(data, signature, hashName, padding) ?? false;
        }

        #endregion

        #region Verfiy Hash

        public static bool VerifyHash(string algorithmName, byte[] data, byte[] hash)
        {
            using (var alg = CreateHashAlgorithm(algorithmName))
            {
                return alg.ComputeHash(data).SequenceEqual(hash);
            }
        }

        /// <summary>
        /// algorithmName must be an HMAC name such as "HMACSHA256", not a hash name such as
        /// "SHA256".
        /// </summary>
        public static bool VerifyHash(string algorithmName, byte[] data, byte[] hash, byte[] key)
        {
            using (var alg = CreateHMAC(algorithmName))
            {
                alg.Key = key;
                return FixedTimeEquals(alg.ComputeHash(data), hash);
            }
        }

        #endregion

        #region Hash

        /// <summary>
        /// Output length follows the algorithm: 32, 48 or 64 bytes for SHA256, SHA384 or SHA512.
        /// </summary>
        public static byte[] ComputeHash(string algorithmName, byte[] data)
        {
            using (var alg = CreateHashAlgorithm(algorithmName))
            {
                return alg.ComputeHash(data);
            }
        }

        public static byte[] ComputeHash(string algorithmName, byte[] data, byte[] key)
        {
            using (var alg = CreateHMAC(algorithmName))
            {
                alg.Key = key;
                return alg.ComputeHash(data);
            }
        }

        #endregion

        /// <summary>
        /// A size of zero returns an empty array; a negative size throws OverflowException when the
        /// array is allocated.
        /// </summary>
        public static byte[] GenerateRandom(int size)
        {
            var random = new byte[size];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(random);
            }
            return random;
        }

        /// <summary>
        /// Lengths from 4 to 25 inclusive are accepted; anything else throws ArgumentException.
        /// </summary>
        public static string GeneratePIN(int length)
        {
            if (length < 4)
                throw new ArgumentException("PIN length must be greater than 4.");

            if (length > 25)
                throw new ArgumentException("PIN length must be smaller than 25.");

            char[] chars = new char[length];
            byte[] numbers = GenerateRandom(length);

            for (int i = 0; i < length; i++)
            {
                // Each random byte is reduced modulo 10, so byte 237 gives position 7 and the
                // character '7'.
                int pos = numbers[i] % PinChars.Length;
                chars[i] = PinChars[pos];
            }

            return new string(chars);
        }

        internal static HashAlgorithmName GetHashAlgorithmName(string name)
        {
            // nameof yields the constant's own text, so only exact, case-sensitive names match.
            // "SHA256" maps to HashAlgorithmName.SHA256, while "sha256" throws.
            switch (name)
            {
                case nameof(AlgorithmNames.Hash.SHA256):
                    return HashAlgorithmName.SHA256;

                case nameof(AlgorithmNames.Hash.SHA384):
                    return HashAlgorithmName.SHA384;

                case nameof(AlgorithmNames.Hash.SHA512):
                    return HashAlgorithmName.SHA512;

                default:
                    throw new NotSupportedException("GetHashAlgorithmName not supported for: " + name);
            }
        }

        /// <summary>
        /// Compares every byte whatever the earlier ones held, so the time taken does not tell
        /// how many leading bytes of a tag match.
        /// </summary>
        private static bool FixedTimeEquals(byte[] left, byte[] right)
        {
            if (left.Length != right.Length)
            {
                return false;
            }

            var difference = 0;
            for (var i = 0; i < left.Length; i++)
            {
                // Every differing bit stays set in difference. For example, 0x5A against 0x5B
                // leaves 0x01, so the result is false.
                difference |= left[i] ^ right[i];
            }

            return difference == 0;
        }

        private static SymmetricAlgorithm CreateSymmetricAlgorithm(string name)
        {
            // The switch is case-sensitive. Only "Aes" is accepted; the other symmetric names in
            // AlgorithmNames throw.
            switch (name)
            {
                case AlgorithmNames.Symmetric.Aes:
                    return Aes.Create();

                default:
                    throw new NotSupportedException("CreateSymmetricAlgorithm not supported for: " + name);
            }
        }

        private static HashAlgorithm CreateHashAlgorithm(string name)
        {
            switch(name)
            {
                case AlgorithmNames.Hash.SHA256:
                    return SHA256.Create();

                case AlgorithmNames.Hash.SHA384:
                    return SHA384.Create();

                case AlgorithmNames.Hash.SHA512:
                    return SHA512.Create();

                default:
                    throw new NotSupportedException("CreateHashAlgorithm not supported for: " + name);
            }
        }

        /// <summary>
        /// Each instance is built with its own generated key, which the callers replace through Key
        /// before hashing.
        /// </summary>
        private static HMAC CreateHMAC(string name)
        {
            switch (name)
            {
                case AlgorithmNames.HMAC.HMACSHA256:
                    return new HMACSHA256();

                case AlgorithmNames.HMAC.HMACSHA384:
                    return new HMACSHA384();

                case AlgorithmNames.HMAC.HMACSHA512:
                    return new HMACSHA512();

                default:
                    throw new NotSupportedException("CreateHMAC not supported for: " + name);
            }
        }
    }
}

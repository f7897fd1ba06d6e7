/*
 * String constants name hash, symmetric, asymmetric and HMAC algorithms, grouped by kind into
 * nested static classes. Each constant's value is spelled exactly like its field, so nameof on a
 * field gives the same text as the field's value. CryptoService's factories switch on these
 * strings.
 */
namespace VeltaLio.Security
{
    public static class AlgorithmNames
    {
        public static class Hash
        {
            public const string SHA256 = "SHA256";
            public const string SHA384 = "SHA384";
            public const string SHA512 = "SHA512";
        }

        /// <summary>
        /// CryptoService.CreateSymmetricAlgorithm accepts only Aes from this group; passing DES,
        /// RC2 or Rijndael throws NotSupportedException.
        /// </summary>
        public static class Symmetric
        {
            public const string Aes = "Aes";
            public const string DES = "DES";
            public const string RC2 = "RC2";
            public const string Rijndael = "Rijndael";
        }

        public static class Asymmetric
        {
            public const string RSA = "RSA";
            public const string DSA = "DSA";
            public const string ECDsa = "ECDsa";
            public const string ECDsaCng = "ECDsaCng";
            public const string ECDiffieHellman = "ECDiffieHellman";
            public const string ECDiffieHellmanCng = "ECDiffieHellmanCng";
        }

        /// <summary>
        /// CryptoService.CreateHMAC accepts only HMACSHA256, HMACSHA384 and HMACSHA512 from this
        /// group; passing any other name here throws NotSupportedException.
        /// </summary>
        public static class HMAC
        {
            public const string HMACMD5 = "HMACMD5";
            public const string HMACRIPEMD160 = "HMACRIPEMD160";
            public const string HMACSHA256 = "HMACSHA256";
            public const string HMACSHA384 = "HMACSHA384";
            public const string HMACSHA512 = "HMACSHA512";
            public const string MACTripleDES = "MACTripleDES";
        }
    }
}

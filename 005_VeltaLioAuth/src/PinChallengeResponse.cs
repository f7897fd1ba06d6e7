namespace VeltaLio.Auth
{
    using VeltaLio.Security;
    using System;
    using System.Text;

    /// <summary>
    /// PIN challenge response
    /// </summary>
    public class PinChallengeResponse : AuthMessage
    {
        public const string ReferenceName = "VeltaLio.Auth/PinChallengeResponse";

        public PinChallengeResponse() : base(ReferenceName) { }

        public string ReferenceId { get; set; }

        public string Hash { get; set; }

        /// <summary>
        /// Check if correct hash calculated
        /// </summary>
        /// <param name="request">request used to set initial nonce and Hmac</param>
        /// <param name="pin">the original full length pin</param>
        /// <returns>true if hash can be verified</returns>
        public bool IsHashComparable(PinChallengeRequest request, string pin)
        {
            // The response must echo the request Id, so a hash computed for a different challenge
            // is rejected before any crypto runs.
            if (request.Id != ReferenceId || string.IsNullOrEmpty(pin))
            {
                return false;
            }
            // Hash and Nonce must be valid Base64, otherwise FromBase64String throws
            // FormatException instead of returning false. The PIN is ASCII-encoded, so non-ASCII
            // characters become '?'.
            return CryptoService.VerifyHash(
                request.Hmac,
                System.Text.Encoding.ASCII.GetBytes(pin),
                Convert.FromBase64String(Hash),
                Convert.FromBase64String(request.Nonce));
        }
    }
}

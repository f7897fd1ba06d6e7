/*
 * A PIN challenge message. Each new request gets a fresh GUID id and a Base64 random nonce, and
 * names HMACSHA256 as the hash the response is checked with.
 */
namespace VeltaLio.Auth
{
    using VeltaLio.Security;
    using System;

    /// <summary>
    /// PIN challenge request to verify its digest
    /// </summary>
    public class PinChallengeRequest : AuthMessage
    {
        public const string ReferenceName = "VeltaLio.Auth/PinChallengeRequest";

        public string Id { get; set; } = Guid.NewGuid().ToString();

        public string Nonce { get; set; } = Convert.ToBase64String(CryptoService.GenerateRandom(128));

        public string Hmac { get; set; } = "HMACSHA256";

        public PinChallengeRequest() : base(ReferenceName) { }

        public PinOriginator PinOriginator { get; set; }
    }
}

using VeltaLio.Serialization;

using System;
using System.Collections.Generic;

using System.Linq;

namespace VeltaLio.Utils.Jwt
{
    /// <summary>
    /// Provides utility methods for working with JSON Web Tokens (JWT).
    /// Handles validation, claims extraction, expiration checking, and other JWT operations.
    /// </summary>
    /// <remarks>
    /// This static utility class provides methods for:
    /// - Validating JWT token structure and format
    /// - Extracting claims from token payload
    /// - Checking token expiration
    /// - Retrieving specific claim values
    /// - Safe token parsing with exception handling
    /// The utility handles base64url decoding and JSON parsing automatically,
    /// providing a high-level interface for common JWT operations.
    /// </remarks>
    public static class JwtHelper
    {
        /// <summary>
        /// Validates JWT token format to ensure it has the correct JWT structure.
        /// JWT tokens must consist of three base64url-encoded parts separated by dots: header.payload.signature.
        /// </summary>
        /// <param name="serviceToken">The JWT token string to validate.</param>
        /// <returns>
        /// An array of three strings representing the header, payload, and signature parts of the token.
        /// Returns an empty array if the token is null or whitespace.
        /// </returns>
        /// <exception cref="FormatException">
        /// Thrown if the token does not contain exactly three parts separated by dots.
        /// </exception>
        public static string[] Validate(string serviceToken)
        {
            // Blank input returns an empty array rather than throwing; any other count of
            // dot-separated parts throws.
            if (string.IsNullOrWhiteSpace(serviceToken))
            {
                return Array.Empty<string>();
            }

            var parts = serviceToken.Split('.');
            if (parts.Length != 3)
            {
                throw new FormatException($"Invalid JWT token format. Expected 3 parts, got {parts.Length}");
            }

            return parts;
        }

        /// <summary>
        /// Extracts all claims from a JWT token with safe exception handling.
        /// Returns an empty dictionary if the token is invalid or cannot be parsed.
        /// </summary>
        /// <param name="token">The JWT token string to extract claims from.</param>
        /// <returns>
        /// A dictionary containing all claims from the token payload.
        /// Returns empty dictionary if token is null, invalid, or parsing fails.
        /// </returns>
        public static IDictionary<string, object> GetClaims(string token)
        {
            // Only the payload is decoded; the signature is never checked, so claims come from an
            // unverified token.
            try
            {
                // Validate token structure and split into header, payload, signature parts
                var parts = Validate(token);
                if (parts == null || parts.Length == 0)
                {
                    return new Dictionary<string, object>();
                }

                // Decode the payload (second part) from base64url and parse as JSON
                byte[] payloadBytes = Base64UrlEncoding.Decode(parts[1]);
                string jsonPayload = System.Text.Encoding.UTF8.GetString(payloadBytes);

                // Deserialize JSON into strongly-typed dictionary
                return Json.Deserialize<IDictionary<string, object>>(jsonPayload) ?? new Dictionary<string, object>();
            }
            catch (Exception)
            {
                // Return empty dictionary on any parsing error
                return new Dictionary<string, object>();
            }
        }

        /// <summary>
        /// Extracts specific claims from a JWT token by key intersection using hash-based lookup.
        /// Only returns claims that are both present in the token and in the provided keys array.
        /// </summary>
        /// <param name="token">The JWT token string to extract claims from.</param>
        /// <param name="keys">Array of claim keys to extract.</param>
        /// <returns>
        /// A dictionary containing only the requested claims that exist in the token.
        /// Returns empty dictionary if token is invalid or no matching keys found.
        /// </returns>
        public static IDictionary<string, object> GetClaims(string token, IEnumerable<string> keys)
        {
            if (keys == null)
            {
                throw new ArgumentNullException(nameof(keys));
            }

            // Get all claims from the token
            var allClaims = GetClaims(token);
            if (allClaims == null)
            {
                return new Dictionary<string, object>();
            }

            // Convert to HashSet
            var keySet = new HashSet<string>(keys, StringComparer.OrdinalIgnoreCase);

            // Extract only matching claims using efficient hash-based intersection
            return allClaims
                .Where(kvp => keySet.Contains(kvp.Key))
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Extracts a specific claim value from a JWT token with type conversion.
        /// Returns the converted value if the claim exists, otherwise returns the default value.
        /// </summary>
        /// <typeparam name="T">The expected type of the claim value.</typeparam>
        /// <param name="token">The JWT token string to extract the claim from.</param>
        /// <param name="claimName">The name of the claim to extract.</param>
        /// <returns>
        /// The claim value converted to the specified type, or default(T) if the claim doesn't exist.
        /// </returns>
        /// <exception cref="ArgumentException">Thrown when claimName is null or empty.</exception>
        public static T GetClaimValue<T>(string token, string claimName)
        {
            if (string.IsNullOrWhiteSpace(claimName))
            {
                throw new ArgumentException("Claim name cannot be null or empty", nameof(claimName));
            }

            // Get all claims from the token using the existing method
            var claims = GetClaims(token);

            // Check if the claim exists and return it
            if (claims != null && claims.TryGetValue(claimName, out object claimValue))
            {
                // Handle type conversion if needed
                if (claimValue is T typedValue)
                {
                    return typedValue;
                }

                // Attempt to convert if types don't match directly
                return (T)Convert.ChangeType(claimValue, typeof(T));
            }

            return default(T);
        }

        /// <summary>
        /// Checks if a JWT token is expired based on its expiration claim.
        /// </summary>
        /// <param name="token">The JWT token string to check.</param>
        /// <returns>
        /// True if the token is expired or if expiration cannot be determined, false if the token is still valid.
        /// </returns>
        public static bool IsTokenExpired(string token)
        {
            // Retrieve the expiration claim from the token
            long expirationUnixTime = GetClaimValue<long>(token, "exp");

            if (expirationUnixTime > 0)
            {
                // Convert Unix timestamp to DateTimeOffset
                DateTimeOffset expirationTime = DateTimeOffset.FromUnixTimeSeconds(expirationUnixTime);

                // Compare against current UTC time
                return DateTimeOffset.UtcNow > expirationTime;
            }

            // Treat tokens without an expiration claim as expired
            return true;
        }

        /// <summary>
        /// Retrieves the expiration time of a JWT token from its expiration claim.
        /// </summary>
        /// <param name="token">The JWT token string to get expiration from.</param>
        /// <returns>
        /// A DateTimeOffset representing when the token expires, or null if no valid expiration claim is found.
        /// </returns>
        public static DateTimeOffset? GetTokenExpiration(string token)
        {
            // Retrieve the expiration claim from the token
            long expirationUnixTime = GetClaimValue<long>(token, "exp");

            if (expirationUnixTime > 0)
            {
                // Convert Unix timestamp to DateTimeOffset
                return DateTimeOffset.FromUnixTimeSeconds(expirationUnixTime);
            }

            // Return null if the expiration claim is missing or invalid
            return null;
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.Linq;

namespace VeltaLio.Net
{
    /// <summary>
    /// Resolves a fully-qualified type name (as stored in JMessage.Type) to the
    /// corresponding .NET Type by searching all currently loaded assemblies.
    /// Results are cached for performance.
    /// </summary>
    public static class TypeResolver
    {
        private static readonly ConcurrentDictionary<string, Type> _resolvedTypeCache = new ConcurrentDictionary<string, Type>();

        /// <summary>
        /// Tries to find a Type whose FullName is <paramref name="fullName"/>, else one whose Name matches its last
        /// segment. For example: "VeltaLio.Core.QRCodeRequest" → a type named QRCodeRequest.
        /// Returns null if no matching type is found in any loaded assembly.
        /// </summary>
        public static Type Resolve(string fullName)
        {
            if (string.IsNullOrWhiteSpace(fullName))
                return null;

            // Only hits are cached, so a miss rescans every loaded assembly on each call.
            if (_resolvedTypeCache.TryGetValue(fullName, out var cachedType))
                return cachedType;

            // Take only the last segment as the class name (e.g. "QRCodeRequest")
            var segments = fullName.Split('.');
            // Without a full-name match, the first type with that simple name wins, in assembly
            // order. A nested name like "A.Outer+Inner" leaves "Outer+Inner", which matches no
            // Name, so it is found by its full name only.
            var className = segments[segments.Length - 1];

            var types = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(assembly =>
                {
                    // An assembly whose types can't all be loaded is skipped entirely.
                    try { return assembly.GetTypes(); }
                    catch { return Array.Empty<Type>(); }
                })
                .ToList();
            var foundType = types.FirstOrDefault(type => type.FullName == fullName) ?? types.FirstOrDefault(type => type.Name == className);

            if (foundType != null)
            {
                _resolvedTypeCache[fullName] = foundType;
            }

            return foundType;
        }

        /// <summary>
        /// Clears the cached entries. Useful for testing or dynamic assembly loading scenarios.
        /// </summary>
        public static void ClearCache() => _resolvedTypeCache.Clear();
    }
}

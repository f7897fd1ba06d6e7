/*
 * Masks properties marked with SensitiveDataAttribute during Json.NET serialization, but only when
 * the resolver is built with redaction enabled. Each property contract is built by the base class
 * first. For a flagged member, the resolver then swaps in a value provider that returns a fixed
 * mask string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Reflection;

namespace VeltaLio.Utils.JsonHelper
{
    public class CustomRedactionResolver : DefaultContractResolver
    {
        public readonly bool _enableRedaction;

        public CustomRedactionResolver(bool enableRedaction)
        {
            _enableRedaction = enableRedaction;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty prop = base.CreateProperty(member, memberSerialization);

            // Passing true also finds the attribute when it is inherited.
            if (_enableRedaction && member.GetCustomAttribute<SensitiveDataAttribute>(true) != null)
            {
                prop.ValueProvider = new RedactedValueProvider();
                // The type is declared as string to match the mask the provider returns, whatever
                // the member's real type.
                prop.PropertyType = typeof(string);
            }

            return prop;
        }
    }

    internal class RedactedValueProvider : IValueProvider
    {
        public object GetValue(object target)
        {
            return "***MASKED***";
        }

        /// <summary>
        /// Writes are discarded, so deserializing into a redacted property leaves the target
        /// unchanged.
        /// </summary>
        public void SetValue(object target, object value)
        {
            // No set required since we're overriding the value provider
        }
    }
    
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class SensitiveDataAttribute : Attribute
    {
        public SensitiveDataAttribute()
        {
        }
    }
}

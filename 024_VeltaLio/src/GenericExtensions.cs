/*
 * Best-effort conversions that return the target type's default instead of throwing: CastTo
 * handles arrays, enums, nullables and IConvertible types, SafeCastTo wraps it, and
 * GetPropertyValue reads a property by name through reflection and converts the result.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace VeltaLio
{
    public static class GenericExtensions
    {
        public static T CastTo<T>(this object value)
        {            
            TypeInfo objectType = typeof(T).GetTypeInfo();
            if (value == null)
            {
                return default(T);
            }
            // Arrays are not converted element by element; the value must already be of the array
            // type, or the result is default.
            if (objectType.IsArray)
            {
                try
                {
                    return (T)value;
                }
                catch
                {
                    return default(T);
                }
            }
            try
            {
                if (objectType.IsEnum)
                {
                    // The value goes through its string form and is parsed ignoring case, so both
                    // member names and numeric strings such as "2" map to members.
                    return (T)Enum.Parse(objectType.AsType(), Convert.ToString(value), true);
                }
                if (objectType.IsGenericType && objectType.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
                {
                    // Nullable<X> is unwrapped to X so that ChangeType targets X; the boxed X then
                    // unboxes into T.
                    NullableConverter nullableConverter = new NullableConverter(objectType.AsType());
                    objectType = nullableConverter.UnderlyingType.GetTypeInfo();
                    if (objectType.IsEnum)
                    {
                        return (T)Enum.Parse(objectType.AsType(), Convert.ToString(value), true);
                    }
                }
                return (T)Convert.ChangeType(value, objectType.AsType());
            }
            catch (Exception) { return default(T); }
        }

        public static T SafeCastTo<T>(this object value)
        {
            try
            {
                return CastTo<T>(value);
            }
            catch (Exception)
            {
            
            }
            return default(T);
        }

        public static T GetPropertyValue<T>(this object obj, string propertyName)
        {
            try
            {
                // Only public properties are found this way; a missing property, a null obj or a
                // getter that throws all give default.
                var propInfo = obj.GetType().GetProperty(propertyName);
                if (null != propInfo)
                {
                    return propInfo.GetValue(obj, null).SafeCastTo<T>();
                }
            }
            catch (Exception) { }
            return default(T);
        }
    }
}

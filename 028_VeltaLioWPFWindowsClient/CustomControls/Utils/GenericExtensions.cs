using System.Reflection;

namespace VeltaLio.WPF.CustomControls.Utils
{
    public static class GenericExtensions
    {
        /// <summary>
        /// Gives the name of the property a get_ or set_ accessor belongs to, so that both
        /// accessors of a property resolve to the same key; any other method keeps its own name.
        /// </summary>
        public static string GetPropertyName(this MethodBase method)
        {
            var name = method.Name;
            return name.StartsWith("get_") || name.StartsWith("set_") ? name.Substring(4) : name;
        }
    }
}

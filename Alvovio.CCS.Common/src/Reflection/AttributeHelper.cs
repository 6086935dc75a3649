using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Alvovio.CCS.Common.Reflection
{
    /// <summary>
    /// Reads custom attributes, inherited ones included.
    /// </summary>
    public static class AttributeHelper
    {
        /// <summary>
        /// The first attribute of type T, or null; a null target gives null.
        /// </summary>
        public static T GetAttribute<T>(ICustomAttributeProvider target) where T : class
        {
            return GetAttributes<T>(target).FirstOrDefault();
        }

        /// <summary>
        /// Every attribute of type T; empty for a null target.
        /// </summary>
        public static IEnumerable<T> GetAttributes<T>(ICustomAttributeProvider target) where T : class
        {
            return (target == null)
                ? Enumerable.Empty<T>()
                : target.GetCustomAttributes(typeof(T), true).Cast<T>();
        }
    }
}

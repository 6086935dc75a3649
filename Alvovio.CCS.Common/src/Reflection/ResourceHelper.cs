/*
 * Reads the value of a static property named by a string of the form "namespace.class.property,
 * assembly", caching each result by that exact string. On a cache miss the name is split with two
 * regular expressions, the type is loaded through ObjectLoader, and the property is read by
 * reflection. A lookup that yields null is cached too, so it is not retried; a type that can't be
 * loaded throws and is not cached.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using Alvovio.CCS.Common.Threading;


namespace Alvovio.CCS.Common.Reflection
{
    public static class ResourceHelper
    {
        private static object _cs = new object();
        /// <summary>
        /// Keys are the raw objectFQN strings, so "A.B, C" and "A.B,C" are stored separately.
        /// </summary>
        private static System.Collections.Generic.IDictionary<string, object> _GetObjectCache = new System.Collections.Generic.Dictionary<string, object>();

        private static void
        Split (string objectFQN, out string assembly, out string classname, out string propertyname)
        {
            assembly = string.Empty;
            classname = string.Empty;
            propertyname = string.Empty;

            // objectfqn is the first run of text without commas or spaces, and assembly is the
            // spaceless text after the comma, which may be empty; e.g. "Res.Strings.Title, MyAsm"
            // gives "Res.Strings.Title" and "MyAsm".
            Regex ra = new Regex(@"\s*(?<objectfqn>[^,\s]+)\s*,\s*(?<assembly>[^\s]*)\s*");
            Match m1 = ra.Match(objectFQN);
            if(!m1.Success)
            {
                throw new ArgumentException(string.Format("objectFQN is not a valid property-fully-qualified-name: {0}", objectFQN));
            }

            string objectfqn = m1.Groups["objectfqn"].Value;
            assembly = m1.Groups["assembly"].Value;

            // The greedy classname backtracks to the last dot, so "Res.Strings.Title" gives class
            // "Res.Strings" and property "Title".
            Regex rb = new Regex(@"\s*(?<classname>[^\s]+)\s*\.\s*(?<propertyname>[^\s]+)\s*");
            Match m2 = rb.Match(objectfqn);
            if(!m2.Success)
            {
                throw new ArgumentException(string.Format("objectFQN is not a valid property-fully-qualified-name: {0}", objectFQN));
            }

            classname = m2.Groups["classname"].Value;
            propertyname = m2.Groups["propertyname"].Value;
        }

        private static PropertyInfo
        GetResourcePropertyInfo (string assembly, string classname, string propertyname)
        {
            string typename = string.Format("{0},{1}", classname, assembly);
            Type t = null;

            try
            {
                t = ObjectLoader<Type>.Load(typename);
            }
            catch(ObjectLoaderException)
            {
                // A loader failure is treated like a missing type and turned into the
                // InvalidOperationException below, which GetObject_NotCached does not catch.
                t = null;
            }

            if(t == null)
            {
                throw new System.InvalidOperationException(
                    string.Format("Unable to load the specified object: {0}", typename));
            }

            // A public static property wins, and a non-public static one is the fallback; with
            // neither, the result is null.
            PropertyInfo pi = t.GetProperty(propertyname, BindingFlags.Public | BindingFlags.Static);
            if(pi == null)
            {
                pi = t.GetProperty(propertyname, BindingFlags.NonPublic | BindingFlags.Static);
            }

            return pi;
        }


        /// <summary>
        /// Gets the string associated with objectFQN.  It is exactly the
        /// same as GetObject except it returns a casted System.String.
        /// </summary>
        /// <param name="objectFQN"></param>
        /// <returns></returns>
        public static string
        GetString (string objectFQN)
        {
            // A value that is not a string comes back as null.
            return GetObject(objectFQN) as string;
        }///GetString

        /// <summary>
        /// Retrieves an object based on the object fully-qualified-name.
        /// objectFQN is of the form:
        ///     namespace.class.propertyname, assemblyname
        /// </summary>
        /// <param name="objectFQN"></param>
        /// <returns></returns>
        private static object
        GetObject (string objectFQN)
        {
            return GetObject_Cached(objectFQN);
        }

        private static object
        GetObject_NotCached (string objectFQN)
        {
            object o = null;

            try
            {
                ObjectLoader<object>.LogDetails.Verbose("Entering GetResourceObject; objectFQN = {0}",  objectFQN);

                string assembly, classname, propertyname;
                Split(objectFQN, out assembly, out classname, out propertyname);

                PropertyInfo pi = GetResourcePropertyInfo(assembly, classname, propertyname);
                if(pi != null)
                {
                    // The property is static, so no target object or index arguments are passed.
                    o = pi.GetValue(null, null);
                }
            }
            catch(ArgumentException arge)
            {
                // property doesn't exist
                o = null;

                // Malformed names from Split end here: the error is logged and the result is null,
                // which the caller then caches.
                ObjectLoader<object>.LogDetails.Error(arge, "Error while loading the string resource");
            }
            finally
            {
                ObjectLoader<object>.LogDetails.Verbose("Leaving GetResourceObject: {0}", o == null ? "[null]" : o);
            }

            return o;
        }

        private static object
        GetObject_Cached (string objectFQN)
        {
            object value = null;
            ThreadSafe.Execute(_cs, delegate {
                if(!_GetObjectCache.TryGetValue(objectFQN, out value))
	            {
		            // Add follows the load, so a load that throws leaves no cache entry.
		            value = GetObject_NotCached(objectFQN);
		            _GetObjectCache.Add(objectFQN, value);
	            }
            });

            return value;
        }

    }///class ResourceHelper
}///namespace Alvovio.CCS.Common.Reflection

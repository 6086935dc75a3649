using System;
using Alvovio.Logging;

namespace Alvovio.CCS.Common.Reflection
{
    /// <summary>
    /// Loads a type by its assembly-qualified name and makes an instance of it as T.
    /// </summary>
    public static class ObjectLoader<T>
    {
        /// <summary>
        /// Detailed log of the loads.
        /// </summary>
        public static ICategoryLogger LogDetails
        {
            get { return LogSingleton.Instance["CCS.Common.ObjectLoader"]; }
        }

        /// <summary>
        /// A type that is not found gives default(T). When T is System.Type the type itself is
        /// returned, else an instance built with the parameters. A failed load or cast throws
        /// ObjectLoaderException.
        /// </summary>
        public static T Load(string assemblyQualifiedName, params object[] parameters)
        {
            Type type;
            try
            {
                type = Type.GetType(assemblyQualifiedName, false, true);
            }
            catch (Exception e)
            {
                throw new ObjectLoaderException(string.Format("Cannot load type {0}", assemblyQualifiedName), e);
            }

            if (type == null)
            {
                LogDetails.Verbose("ObjectLoader - type not found: {0}", assemblyQualifiedName);
                return default(T);
            }

            object loaded;
            try
            {
                loaded = (typeof(T) == typeof(Type)) ? type : Activator.CreateInstance(type, parameters);
            }
            catch (Exception e)
            {
                throw new ObjectLoaderException(string.Format("Cannot create an instance of {0}", assemblyQualifiedName), CoreUtilities.SkipTargetInvocationException(e));
            }

            if (!(loaded is T))
            {
                throw new ObjectLoaderException(string.Format("{0} is not a {1}", assemblyQualifiedName, typeof(T).FullName));
            }
            return (T)loaded;
        }
    }

    /// <summary>
    /// A type could not be loaded or made into the requested type.
    /// </summary>
    [Serializable]
    public class ObjectLoaderException : Exception
    {
        public ObjectLoaderException(string message)
            : base(message)
        {
        }

        public ObjectLoaderException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}

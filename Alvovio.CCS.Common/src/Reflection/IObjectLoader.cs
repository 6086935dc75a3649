/*
 * Loader that lists its supported types and returns an object for a type, an assembly-qualified
 * name and arguments.
 */
using System;
using System.Collections.Generic;

namespace Alvovio.CCS.Common.Reflection
{
    public interface IObjectLoader
    {
        IEnumerable<Type> SupportedTypes { get; }

        object Load(Type type, string assemblyQualifiedName, params object[] parameters);
    }
}

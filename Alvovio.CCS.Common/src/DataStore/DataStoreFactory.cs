/*
 * Builds a data store from settings. It loads the type named by ObjectFQN, picks a constructor,
 * invokes it and casts the result to IDataStore<T>. Null settings return null. Every failure is
 * logged and rethrown as a DataStoreException, so the DataStoreExceptions raised inside the try
 * become the inner exception of an outer one.
 */
namespace Alvovio.CCS.Common.DataStore
{
    using System;
    using System.Reflection;
    using Alvovio.CCS.Common.Reflection;
    using Alvovio.CCS.Common.Logging;

    public static class DataStoreFactory
    {
        public static IDataStore<T> Create<T>(IDataStoreSettings settings)
        {
            try
            {
                if (settings == null)
                {
                    return null;
                }

                // A null result becomes a DataStoreException naming the type.
                Type objectType = ObjectLoader<Type>.Load(settings.ObjectFQN);
                if (objectType == null)
                {
                    throw new DataStoreException(
                        string.Format("Unable to find requested data store type: {0}", settings.ObjectFQN)
                        );
                }

                // Prefers a public constructor taking IDataStoreSettings and falls back to a
                // public parameterless one; GetConstructor with a type array searches only public
                // instance constructors.
                ConstructorInfo hasSettings = objectType.GetConstructor(new Type[] { typeof(IDataStoreSettings) });
                ConstructorInfo hasNoArgs = objectType.GetConstructor(new Type[] { });

                if (hasSettings == null)
                {
                    hasSettings = hasNoArgs;
                }
                if (hasSettings == null)
                {
                    throw new DataStoreException(
                        string.Format("Requested data store type ({0}) does not have a default constructor or a constructor which takes a {1}",
                        settings.ObjectFQN,
                        typeof(IDataStoreSettings).Name
                        ));
                }

                // The parameter count shows which constructor was chosen: zero parameters gets no
                // arguments, otherwise the settings are passed.
                object[] constructorArgs = hasSettings.GetParameters().Length == 0 ? new object[] { } : new object[] { settings };
                object instance = hasSettings.Invoke(constructorArgs);
                if (instance == null)
                {
                    throw new DataStoreException(
                        string.Format("Requested data store type ({0}) cannot be constructed",
                        settings.ObjectFQN
                        ));
                }

                // A type that does not implement IDataStore for this T fails here even though it
                // was constructed.
                IDataStore<T> retVal = instance as IDataStore<T>;
                if (retVal == null)
                {
                    throw new DataStoreException(
                        string.Format("Requested data store type ({0}) was constructed, but could not be cast the requested type: IDataStore<{1}>",
                        settings.ObjectFQN,
                        typeof(T).Name
                        ));
                }

                return retVal;
            }
            catch (Exception ex)
            {

                // settings is non-null here, because the null case returned before anything could
                // throw.
                new LogHelper("Common.DataStore").Details.Error(ex, "Failed to construct the requested datastore object: {0}", settings.ObjectFQN);
                throw new DataStoreException(
                    string.Format("Failed to construct the requested datastore object: {0}", settings.ObjectFQN),
                    ex
                    );
            }
        }
    }
}

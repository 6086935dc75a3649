// Stand-in for Alvovio.CSM.Business.Shared.ServiceFactory (outside code). The real one reaches a
// hosted service; this one creates, in this process, the implementation class that the contract's
// IntegrationBridgeAttribute names.
using System;
using Alvovio.CSM.IntegrationServices.Support;

namespace Alvovio.CSM.Business.Shared
{
    public static class ServiceFactory
    {
        public static ServiceFactory<T> GetFactory<T>() where T : class
        {
            return new ServiceFactory<T>();
        }
    }

    public sealed class ServiceFactory<T> : IDisposable where T : class
    {
        private readonly Type _implementation;

        internal ServiceFactory()
        {
            IntegrationBridgeAttribute bridge = (IntegrationBridgeAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(IntegrationBridgeAttribute));
            if (bridge == null)
            {
                throw new InvalidOperationException(typeof(T).FullName + " has no IntegrationBridgeAttribute");
            }
            _implementation = Type.GetType(bridge.ServiceImplementation, true);
        }

        public T Create()
        {
            return (T)Activator.CreateInstance(_implementation);
        }

        public void Dispose()
        {
        }
    }
}

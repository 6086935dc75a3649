// Stand-in for Alvovio.CSM.IntegrationServices.Support (outside code): the attribute that names
// where a service contract is hosted and which class implements it.
using System;

namespace Alvovio.CSM.IntegrationServices.Support
{
    [AttributeUsage(AttributeTargets.Interface, AllowMultiple = false)]
    public class IntegrationBridgeAttribute : Attribute
    {
        public IntegrationBridgeAttribute(string relativeUri, string serviceImplementation)
        {
            RelativeUri = relativeUri;
            ServiceImplementation = serviceImplementation;
        }

        public string RelativeUri { get; private set; }

        /// <summary>
        /// The implementation class, as "Type, Assembly".
        /// </summary>
        public string ServiceImplementation { get; private set; }

        public bool IsPublic { get; set; }

        public string BaseTargetNamespace { get; set; }

        public string Customizer { get; set; }
    }
}

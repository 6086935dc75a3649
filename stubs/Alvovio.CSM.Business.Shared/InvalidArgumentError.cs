// Stand-in for Alvovio.CSM.Business.Shared.Validation (outside code): the fault a service returns
// for a bad argument.
using System.Runtime.Serialization;

namespace Alvovio.CSM.Business.Shared.Validation
{
    [DataContract]
    public class InvalidArgumentError
    {
        [DataMember]
        public string ArgumentName { get; set; }

        [DataMember]
        public string Message { get; set; }
    }
}

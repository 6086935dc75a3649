// Stand-in for the outside blade dispatch assemblies (Alvovio.BladeRequest,
// Alvovio.Blade.CommunicationDispatcher, Alvovio.DispatchProtocol.Support): job requests that carry
// named attachment streams and blade-specific data, and the crypto helper a script job hands in.
using System;
using System.Collections.Generic;
using System.IO;
using Alvovio.BladeRequest;

namespace Alvovio.BladeRequest
{
    /// <summary>
    /// A job request sent to a blade.
    /// </summary>
    public interface IBladeJobRequest
    {
    }
}

namespace Alvovio.Blade.CommunicationDispatcher
{
    /// <summary>
    /// A job request holding named attachment streams and blade-specific data by key.
    /// </summary>
    public class BladeMultiStreamRequestBase : IBladeJobRequest
    {
        private readonly Dictionary<string, Stream> _Attachments = new Dictionary<string, Stream>();
        private readonly Dictionary<string, object> _BladeSpecificData = new Dictionary<string, object>();

        public IDictionary<string, Stream> Attachments
        {
            get { return _Attachments; }
        }

        public IDictionary<string, object> BladeSpecificData
        {
            get { return _BladeSpecificData; }
        }
    }

    /// <summary>
    /// Reads one blade-specific value of a request by its key.
    /// </summary>
    public class BladeSpecificDataEncryptionHandler
    {
        private readonly string _Key;

        public BladeSpecificDataEncryptionHandler(string key, object encryptionKey = null)
        {
            _Key = key;
        }

        /// <summary>
        /// The value under the key, or default(T) when the request holds none.
        /// </summary>
        public T GetData<T>(IBladeJobRequest request)
        {
            BladeMultiStreamRequestBase multiStreamRequest = request as BladeMultiStreamRequestBase;
            object value;
            if (multiStreamRequest == null || !multiStreamRequest.BladeSpecificData.TryGetValue(_Key, out value))
            {
                return default(T);
            }
            return (T)value;
        }
    }
}

namespace Alvovio.DispatchProtocol.Support
{
    /// <summary>
    /// Handed in by the caller of a script job: turns the secure key that the job carries into the
    /// cipher key followed by the IV.
    /// </summary>
    public interface IQueryParamsCryptoHelper
    {
        byte[] ExtractSecureKey(byte[] secureKey);
    }
}

using Alvovio.Blade.CommunicationDispatcher;
using System.Security.Cryptography;
using Alvovio.DispatchProtocol.Support;

namespace Alvovio.CCS.Business.Standards.QueryAdditionalParams
{
    /// <summary>
    /// Handle the transfer of the query parameters between ccsapp.exe and selected blade security processes.
    /// </summary>
    public class BladeSpecificQueryParamsSecureKeyHandler : BladeSpecificDataEncryptionHandler
    {
        /// <summary>
        /// Constructor that sets the attachment key.
        /// </summary>
        /// <param name="queryParamsAttachmentKey">Attachment key that references to the Cipher-Key &amp; IV in the candidates of Blade Security Processes.</param>
        public BladeSpecificQueryParamsSecureKeyHandler(string queryParamsAttachmentKey, object encryptionKey = null) : base(queryParamsAttachmentKey, encryptionKey) { }
    }

}

using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Alvovio.Blade.CommunicationDispatcher;
using Alvovio.CCS.Common.Collections.Generic;

namespace Alvovio.CCS.Business.Standards.QueryAdditionalParams
{
    /// <summary>
    /// Reads the query params attachment of a job request: parameter id to encrypted value.
    /// </summary>
    public class QueryParamsJobAttachmentExtractor
    {
        /// <summary>
        /// Constructor that sets the name of the attachment to read.
        /// </summary>
        /// <param name="attachmentName">Name of the attachment in the job request.</param>
        public QueryParamsJobAttachmentExtractor(string attachmentName)
        {
            _attachmentName = attachmentName;
        }

        /// <summary>
        /// Reads the attachment, an XmlDictionary of parameter id to encrypted value.
        /// </summary>
        /// <param name="jobRequest">The job request.</param>
        /// <param name="encryptedQueryParams">The encrypted query params, or null.</param>
        /// <returns>True if the request carries the attachment.</returns>
        public bool TryGetAttachment(BladeMultiStreamRequestBase jobRequest, out Dictionary<string, string> encryptedQueryParams)
        {
            encryptedQueryParams = null;
            Stream attachment;
            if (!jobRequest.Attachments.TryGetValue(_attachmentName, out attachment) || attachment == null)
            {
                return false;
            }

            attachment.Position = 0;
            XmlDictionary<string, string> data = (XmlDictionary<string, string>)new XmlSerializer(typeof(XmlDictionary<string, string>)).Deserialize(attachment);
            encryptedQueryParams = new Dictionary<string, string>(data.Data);
            return true;
        }

        /// <summary>
        /// Name of the attachment in the job request.
        /// </summary>
        private readonly string _attachmentName;
    }
}

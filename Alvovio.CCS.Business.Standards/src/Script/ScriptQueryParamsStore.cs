using System;
using System.Collections.Generic;
using System.Linq;
using Alvovio.Blade.CommunicationDispatcher;
using Alvovio.BladeRequest;
using Alvovio.CCS.Business.Standards.QueryAdditionalParams;
using Alvovio.DispatchProtocol.Support;
using Alvovio.Logging;

namespace Alvovio.CCS.Business.Standards.Script
{
    /// <summary>
    /// Singleton class to store the script query params for all running jobs on the client.
    /// </summary>
    public class ScriptQueryParamsStore
    {
        #region Private/protected members

        /// <summary>
        /// Dumb constructor
        /// </summary>
        private ScriptQueryParamsStore()
        {
            // Job IDs are matched without regard to case. The map is static and is created here
            // once, when the single instance is first built.
            _queryParamsPerJob = new Dictionary<string, QueryParamsAttachment>(StringComparer.InvariantCultureIgnoreCase);
        }

        #endregion Private/protected members

        #region Public members

        /// <summary>
        /// Instance of the store
        /// </summary>
        public static ScriptQueryParamsStore Instance
        {
            get
            {
                // Double-checked lock: the outer test avoids locking after creation, and the inner
                // test keeps threads that raced past the first check from building a second store.
                if (_instance == null)
                {
                    lock (_syncObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new ScriptQueryParamsStore();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Extracts the query params from the job request for the given job id.
        /// </summary>
        /// <param name="jobID">The string ID of the job.</param>
        /// <param name="jobRequest">job Request of generic type.</param>
        /// <exception cref="ApplicationException">Thrown if the job request type is not supported.</exception>
        public void ExtractQueryParams(string jobID, IBladeJobRequest jobRequest)
        {
            // Throw if the request is not of a type that is equipped with attachments.
            BladeMultiStreamRequestBase multiStreamRequest = jobRequest as BladeMultiStreamRequestBase;
            if (multiStreamRequest == null)
            {
                // Only multi-stream requests carry attachments, so other request types are refused
                // outright.
                throw new ApplicationException("Invalid job request format.");
            }

            QueryParamsJobAttachmentExtractor attachmentExtractor = new QueryParamsJobAttachmentExtractor(
                                                                        "ScriptQueryParamsAttachment");

            // Try to find the query params attachment in the request.
            Dictionary<string, string> encryptedQueryParams = null;
            // A job without the script attachment stores nothing, and later lookups for it return
            // false instead of throwing.
            if (attachmentExtractor.TryGetAttachment(multiStreamRequest, out encryptedQueryParams))
            {
                // The key comes from the same request and is stored with the encrypted values, so
                // each job keeps its own key.
                byte[] secureKey = GetSecureKeyFromJobRequest(jobRequest);
                lock (_queryParamsMapSyncObject)
                {
                    // A second extraction for the same job overwrites the first entry together
                    // with its key.
                    _queryParamsPerJob[jobID] = new QueryParamsAttachment(encryptedQueryParams, secureKey);
                }

                this.Logger.Verbose("Added script query params for job:" + jobID);
            }
            else
            {
                this.Logger.Verbose("Query params job attachment not found for job:" + jobID);
            }
        }

        /// <summary>
        /// Gets the QueryParams Secure Key supplied in the Job request.
        /// </summary>
        /// <param name="jobRequest">job Request of generic type.</param>
        /// <returns>The secure key</returns>
        private byte[] GetSecureKeyFromJobRequest(IBladeJobRequest jobRequest)
        {
            BladeSpecificQueryParamsSecureKeyHandler secureKeyHandler = new BladeSpecificQueryParamsSecureKeyHandler("ScriptQueryParamsKey");
            return secureKeyHandler.GetData<byte[]>(jobRequest);
        }

        /// <summary>
        /// Removes the query params for the given job id.
        /// </summary>
        /// <param name="jobID">The string ID of the job.</param>
        public void RemoveQueryParams(string jobID)
        {
            lock (_queryParamsMapSyncObject)
            {
                // Removing a missing job ID is a silent no-op, so calling this at every job end is
                // harmless.
                _queryParamsPerJob.Remove(jobID);
                this.Logger.Verbose("Removed query params for job run:" + jobID);
            }
        }

        /// <summary>
        /// Tries to get the query params for the given job id.
        /// </summary>
        /// <param name="jobID">The string ID of the job.</param>
        /// <param name="queryParamsIds">The query parameters IDs.</param>
        /// <param name="cryptoHelper">Encryption helper for DH key extraction</param>
        /// <param name="queryParams">The query params.</param>
        /// <returns>True if there is an entry for the given job id otherwise false.</returns>
        public bool TryGetQueryParams(string jobID, List<string> queryParamsIds, IQueryParamsCryptoHelper cryptoHelper, out Dictionary<string, string> queryParams)
        {
            // Empty or whitespace job IDs are rejected before any lookup.
            if (string.IsNullOrWhiteSpace(jobID))
            {
                throw new ArgumentException("Invalid job id.");
            }

            // Null or empty ID lists are caller errors, not an empty result.
            if (queryParamsIds == null || queryParamsIds.Count == 0)
            {
                throw new ArgumentException("Invalid query parameters ID.");
            }

            queryParams = null;
            QueryParamsAttachment queryParamsAttachment = null;
            // The read takes the same lock as adding and removing, so it never sees the map mid-change.
            bool toReturn;
            lock (_queryParamsMapSyncObject)
            {
                toReturn = _queryParamsPerJob.TryGetValue(jobID, out queryParamsAttachment);
            }
            if (toReturn)
            {
                // Unlike the command store, decryption here also takes the caller's crypto helper,
                // passed on together with the requested IDs.
                queryParams = queryParamsAttachment.GetQueryParams(queryParamsIds, cryptoHelper);
                this.Logger.Verbose("Query parameters found for the param ids:" + string.Join(@";", queryParams.Keys));
            }
            else
            {
                // Only the requested parameter IDs are logged on a miss; the job ID is not.
                this.Logger.Warning("Query parameters not found for the specified param ids:" + string.Join(@";", queryParamsIds));
            }
            
            return toReturn;
        }

        #endregion Public members

        #region Private Members

        /// <summary>
        /// Get logger instance
        /// </summary>
        private ILogger Logger
        {
            get
            {
                return LogSingleton.Instance["ScriptQueryParamsStore"];
            }
        }

        /// <summary>
        /// Singleton instance
        /// </summary>
        private static ScriptQueryParamsStore _instance = null;

        /// <summary>
        /// Object used to synchronize the instance operation
        /// </summary>
        private static readonly object _syncObject = new object();

        /// <summary>
        /// object used to syncronize the _queryParamsPerJob
        /// </summary>
        static readonly private object _queryParamsMapSyncObject = new object();

        /// <summary>
        /// Stores the query params per running job.
        /// </summary>
        static Dictionary<string, QueryParamsAttachment> _queryParamsPerJob = null;

        #endregion
    }
}

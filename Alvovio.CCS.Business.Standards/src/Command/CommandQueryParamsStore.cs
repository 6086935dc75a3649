using System;
using System.Collections.Generic;
using System.Linq;
using Alvovio.Blade.CommunicationDispatcher;
using Alvovio.BladeRequest;
using Alvovio.CCS.Business.Standards.QueryAdditionalParams;
using Alvovio.CCS.Business.Standards.Script;
using Alvovio.Logging;

namespace Alvovio.CCS.Business.Standards.Command
{
    /// <summary>
    /// Singleton class to store the command query params for all running jobs on the client.
    /// </summary>
    public class CommandQueryParamsStore
    {
        #region Private/protected members

        /// <summary>
        /// Dumb constructor
        /// </summary>
        private CommandQueryParamsStore()
        {
            // Job IDs are matched without regard to case, so "Job1" and "JOB1" share one entry.
            // The map is static, so it is created here once, when the single instance is first
            // built.
            _queryParamsPerJob = new Dictionary<string, QueryParamsAttachment>(StringComparer.InvariantCultureIgnoreCase);
        }

        #endregion Private/protected members

        #region Public members

        /// <summary>
        /// Instance of the store
        /// </summary>
        public static CommandQueryParamsStore Instance
        {
            get
            {
                // Double-checked lock: the outer test skips the lock once the instance exists, and
                // the inner test stops two threads that both saw null from each building a store.
                if (_instance == null)
                {
                    lock (_syncObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new CommandQueryParamsStore();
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
                // Only multi-stream requests carry attachments, so any other request type is
                // rejected rather than ignored.
                throw new ApplicationException("Invalid job request format.");
            }

            QueryParamsJobAttachmentExtractor attachmentExtractor = new QueryParamsJobAttachmentExtractor(
                                                                        "CommandQueryParamsAttachment");

            // Try to find the query params attachment in the request.
            Dictionary<string, string> encryptedQueryParams = null;
            // A job without the attachment is not an error: nothing is stored, and later lookups
            // for that job return false.
            if (attachmentExtractor.TryGetAttachment(multiStreamRequest, out encryptedQueryParams))
            {
                // The key is read from the same request and kept with the encrypted values, so
                // each job decrypts with its own key.
                byte[] secureKey = GetSecureKeyFromJobRequest(jobRequest);
                lock (_queryParamsMapSyncObject)
                {
                    // The indexer replaces any earlier entry for the same job, so extracting twice
                    // keeps only the latest attachment and key.
                    _queryParamsPerJob[jobID] = new QueryParamsAttachment(encryptedQueryParams, secureKey);
                }

                this.Logger.Verbose("Added command query params for job:" + jobID);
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
            BladeSpecificQueryParamsSecureKeyHandler secureKeyHandler = new BladeSpecificQueryParamsSecureKeyHandler("CommandQueryParamsKey");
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
                // Removing an unknown or already removed job ID does nothing and does not throw.
                _queryParamsPerJob.Remove(jobID);
                this.Logger.Verbose("Removed query params for job run:" + jobID);
            }
        }

        /// <summary>
        /// Tries to get the query params for the given job id.
        /// </summary>
        /// <param name="jobID">The string ID of the job.</param>
        /// <param name="queryParamsIds">The query parameters IDs.</param>
        /// <param name="queryParams">The query params.</param>
        /// <returns>True if there is an entry for the given job id otherwise false.</returns>
        public bool TryGetQueryParams(string jobID, List<string> queryParamsIds, out Dictionary<string, string> queryParams)
        {
            // Empty or whitespace IDs fail here, before the map is touched.
            if (string.IsNullOrWhiteSpace(jobID))
            {
                throw new ArgumentException("Invalid job id.");
            }

            // An empty ID list is treated as a caller error rather than as a request for nothing.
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
                // The attachment decrypts only the requested IDs; the values it returns are logged
                // by key only.
                queryParams = queryParamsAttachment.GetQueryParams(queryParamsIds);
                this.Logger.Verbose("Query parameters found for the param ids:" + string.Join(@";", queryParams.Keys));
            }
            else
            {
                // The warning lists the requested parameter IDs, not the job ID that was missing.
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
                return LogSingleton.Instance["CommandQueryParamsStore"];
            }
        }

        /// <summary>
        /// Singleton instance
        /// </summary>
        private static CommandQueryParamsStore _instance = null;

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

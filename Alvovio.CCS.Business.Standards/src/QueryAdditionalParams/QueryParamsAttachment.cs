using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Alvovio.DispatchProtocol.Support;

namespace Alvovio.CCS.Business.Standards.QueryAdditionalParams
{
    /// <summary>
    /// The encrypted query params of one job with the secure key that decrypts them.
    /// </summary>
    public class QueryParamsAttachment
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="encryptedQueryParams">Parameter id to base64 AES cipher text.</param>
        /// <param name="secureKey">The cipher key followed by the IV.</param>
        public QueryParamsAttachment(Dictionary<string, string> encryptedQueryParams, byte[] secureKey)
        {
            _encryptedQueryParams = encryptedQueryParams;
            _secureKey = secureKey;
        }

        /// <summary>
        /// Decrypts the requested query params that this attachment holds.
        /// </summary>
        /// <param name="queryParamsIds">The query parameters IDs.</param>
        /// <returns>Parameter id to plain value; never null.</returns>
        public Dictionary<string, string> GetQueryParams(List<string> queryParamsIds)
        {
            return Decrypt(queryParamsIds, _secureKey);
        }

        /// <summary>
        /// Decrypts the requested query params with the key that the crypto helper extracts.
        /// </summary>
        /// <param name="queryParamsIds">The query parameters IDs.</param>
        /// <param name="cryptoHelper">Encryption helper for the key extraction.</param>
        /// <returns>Parameter id to plain value; never null.</returns>
        public Dictionary<string, string> GetQueryParams(List<string> queryParamsIds, IQueryParamsCryptoHelper cryptoHelper)
        {
            return Decrypt(queryParamsIds, cryptoHelper.ExtractSecureKey(_secureKey));
        }

        private Dictionary<string, string> Decrypt(List<string> queryParamsIds, byte[] secureKey)
        {
            Dictionary<string, string> queryParams = new Dictionary<string, string>();
            using (Aes aes = Aes.Create())
            {
                int keyLength = secureKey.Length - aes.BlockSize / 8;
                byte[] key = new byte[keyLength];
                byte[] iv = new byte[secureKey.Length - keyLength];
                Array.Copy(secureKey, key, keyLength);
                Array.Copy(secureKey, keyLength, iv, 0, iv.Length);

                foreach (string id in queryParamsIds)
                {
                    string encrypted;
                    if (_encryptedQueryParams.TryGetValue(id, out encrypted))
                    {
                        using (ICryptoTransform decryptor = aes.CreateDecryptor(key, iv))
                        {
                            byte[] cipher = Convert.FromBase64String(encrypted);
                            queryParams[id] = Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
                        }
                    }
                }
            }
            return queryParams;
        }

        /// <summary>
        /// Parameter id to encrypted value.
        /// </summary>
        private readonly Dictionary<string, string> _encryptedQueryParams;

        /// <summary>
        /// The cipher key followed by the IV.
        /// </summary>
        private readonly byte[] _secureKey;
    }
}

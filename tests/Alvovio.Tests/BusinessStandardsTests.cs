/*
 * Tests the two singleton stores of encrypted query parameters, for command jobs and for script
 * jobs. The Request helper builds each job request: it AES-encrypts every value, serializes the
 * values as an XmlDictionary into a named attachment, and puts the key and IV under a named
 * blade-specific data entry. The command store is expected to read that key directly. The script
 * store gets it through the IQueryParamsCryptoHelper passed to TryGetQueryParams. Both stores are
 * shared instances, so each test uses its own job names to keep the tests apart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using Alvovio.Blade.CommunicationDispatcher;
using Alvovio.BladeRequest;
using Alvovio.CCS.Business.Standards.Command;
using Alvovio.CCS.Business.Standards.Script;
using Alvovio.CCS.Common.Collections.Generic;
using Alvovio.DispatchProtocol.Support;
using Xunit;

namespace Alvovio.Tests
{
    public class BusinessStandardsTests
    {
        /// <summary>
        /// A request that is not a BladeMultiStreamRequestBase; both stores are expected to throw
        /// ApplicationException when given one.
        /// </summary>
        class OtherRequest : IBladeJobRequest { }

        /// <summary>
        /// Hands back the key unchanged but for a leading marker byte that the script job adds.
        /// </summary>
        class MarkerCryptoHelper : IQueryParamsCryptoHelper
        {
            public byte[] ExtractSecureKey(byte[] secureKey)
            {
                // Fails the test unless the script store hands over the stored bytes as they are,
                // with the 0xEE marker still in front.
                Assert.Equal(0xEE, secureKey[0]);
                // With Aes.Create's default 32-byte key and 16-byte IV, 49 bytes come in and 48 go
                // out.
                byte[] key = new byte[secureKey.Length - 1];
                Array.Copy(secureKey, 1, key, 0, key.Length);
                return key;
            }
        }

        /// <summary>
        /// A request whose attachment holds the parameters encrypted with a fresh key; the key
        /// (cipher key followed by IV) goes into the request under keyName, after the prefix bytes.
        /// </summary>
        static BladeMultiStreamRequestBase Request(string attachment, string keyName, byte[] prefix, Dictionary<string, string> plain)
        {
            XmlDictionary<string, string> encrypted = new XmlDictionary<string, string>();
            byte[] secureKey;
            using (Aes aes = Aes.Create())
            {
                foreach (KeyValuePair<string, string> kvp in plain)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(kvp.Value);
                    // A new encryptor for each value makes each value a separate cipher run from
                    // the same key and IV, so each Base64 string decrypts on its own.
                    using (ICryptoTransform encryptor = aes.CreateEncryptor())
                    {
                        encrypted.Data[kvp.Key] = Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
                    }
                }
                // The layout is prefix, then key, then IV: 0 + 32 + 16 = 48 bytes for the command
                // test, and 1 + 32 + 16 = 49 for the script test.
                secureKey = new byte[prefix.Length + aes.Key.Length + aes.IV.Length];
                prefix.CopyTo(secureKey, 0);
                aes.Key.CopyTo(secureKey, prefix.Length);
                aes.IV.CopyTo(secureKey, prefix.Length + aes.Key.Length);
            }
            MemoryStream stream = new MemoryStream();
            new XmlSerializer(typeof(XmlDictionary<string, string>)).Serialize(stream, encrypted);
            BladeMultiStreamRequestBase request = new BladeMultiStreamRequestBase();
            request.Attachments[attachment] = stream;
            request.BladeSpecificData[keyName] = secureKey;
            return request;
        }

        /// <summary>
        /// The non-ASCII value checks that the UTF-8 bytes come back as the same text.
        /// </summary>
        static readonly Dictionary<string, string> Plain = new Dictionary<string, string> { { "p1", "first value" }, { "p2", "zweiter Wert é" } };

        [Fact]
        public void CommandStoreKeepsAndDecryptsQueryParamsPerJob()
        {
            CommandQueryParamsStore store = CommandQueryParamsStore.Instance;
            // The command store reads key and IV straight from the request, so no prefix bytes are
            // added.
            store.ExtractQueryParams("Job1", Request("CommandQueryParamsAttachment", "CommandQueryParamsKey", new byte[0], Plain));

            Dictionary<string, string> values;
            // "JOB1" finds the entry stored as "Job1", so job names ignore case. The unknown name
            // "missing" is left out of the result, and the call still returns true.
            Assert.True(store.TryGetQueryParams("JOB1", new List<string> { "p1", "p2", "missing" }, out values));
            Assert.Equal(Plain, values);

            // Removing also ignores case; after it, the lookup reports false.
            store.RemoveQueryParams("job1");
            Assert.False(store.TryGetQueryParams("Job1", new List<string> { "p1" }, out values));
        }

        [Fact]
        public void CommandStoreRefusesBadRequestsAndArguments()
        {
            CommandQueryParamsStore store = CommandQueryParamsStore.Instance;
            Dictionary<string, string> values;
            Assert.Throws<ApplicationException>(() => store.ExtractQueryParams("Job2", new OtherRequest()));
            // A blank job name and an empty list of names are rejected with ArgumentException, not
            // answered with false.
            Assert.Throws<ArgumentException>(() => store.TryGetQueryParams(" ", new List<string> { "p1" }, out values));
            Assert.Throws<ArgumentException>(() => store.TryGetQueryParams("Job2", new List<string>(), out values));

            // A request with neither an attachment nor a key is accepted without error, but it
            // leaves nothing to find.
            store.ExtractQueryParams("Job2", new BladeMultiStreamRequestBase());
            Assert.False(store.TryGetQueryParams("Job2", new List<string> { "p1" }, out values));
        }

        [Fact]
        public void ScriptStoreDecryptsWithTheKeyFromTheCryptoHelper()
        {
            ScriptQueryParamsStore store = ScriptQueryParamsStore.Instance;
            // The 0xEE prefix is the marker that MarkerCryptoHelper checks and strips before the
            // store decrypts.
            store.ExtractQueryParams("Script1", Request("ScriptQueryParamsAttachment", "ScriptQueryParamsKey", new byte[] { 0xEE }, Plain));

            Dictionary<string, string> values;
            Assert.True(store.TryGetQueryParams("script1", new List<string> { "p2" }, new MarkerCryptoHelper(), out values));
            Assert.Equal("zweiter Wert é", values["p2"]);
            // Only p2 was asked for, so exactly one value comes back.
            Assert.Single(values);

            store.RemoveQueryParams("Script1");
            Assert.False(store.TryGetQueryParams("Script1", new List<string> { "p2" }, new MarkerCryptoHelper(), out values));
            Assert.Throws<ApplicationException>(() => store.ExtractQueryParams("Script2", new OtherRequest()));
        }
    }
}

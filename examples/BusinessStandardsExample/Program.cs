// The Business Standards example: the host's part of a job. It builds a job request carrying two
// AES-encrypted query parameters and their key, hands it to both stores, and reads the values back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using Alvovio.Blade.CommunicationDispatcher;
using Alvovio.CCS.Business.Standards.Command;
using Alvovio.CCS.Business.Standards.Script;
using Alvovio.CCS.Common.Collections.Generic;
using Alvovio.DispatchProtocol.Support;

namespace BusinessStandardsExample
{
    /// <summary>
    /// The script job's key arrives as is in this example.
    /// </summary>
    class PlainKeyHelper : IQueryParamsCryptoHelper
    {
        /// <summary>
        /// Hands the key back unchanged, so Decrypt splits the same bytes that Main packed.
        /// </summary>
        public byte[] ExtractSecureKey(byte[] secureKey)
        {
            return secureKey;
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            Dictionary<string, string> plain = new Dictionary<string, string> { { "Server", "db01.example" }, { "Port", "1433" } };
            BladeMultiStreamRequestBase request = new BladeMultiStreamRequestBase();
            // One AES instance with its generated key and IV encrypts every value, so a single
            // key-plus-IV pair decrypts them all.
            using (Aes aes = Aes.Create())
            {
                XmlDictionary<string, string> encrypted = new XmlDictionary<string, string>();
                foreach (KeyValuePair<string, string> kvp in plain)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(kvp.Value);
                    // A fresh encryptor per value makes each cipher text start from the IV, which
                    // matches Decrypt reading each value on its own.
                    using (ICryptoTransform encryptor = aes.CreateEncryptor())
                    {
                        encrypted.Data[kvp.Key] = Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
                    }
                    Console.WriteLine("{0} encrypted: {1}", kvp.Key, encrypted.Data[kvp.Key]);
                }
                // Key followed by IV, the layout Decrypt expects. With the default 32-byte key and
                // 16-byte IV the array is 48 bytes, and Decrypt takes 48 - 128/8 = 32 bytes as the
                // key and the last 16 as the IV.
                byte[] secureKey = new byte[aes.Key.Length + aes.IV.Length];
                aes.Key.CopyTo(secureKey, 0);
                aes.IV.CopyTo(secureKey, aes.Key.Length);
                foreach (string kind in new[] { "Command", "Script" })
                {
                    // Each kind gets its own serialized stream and key entry, named with the kind
                    // as a prefix.
                    MemoryStream attachment = new MemoryStream();
                    new XmlSerializer(typeof(XmlDictionary<string, string>)).Serialize(attachment, encrypted);
                    request.Attachments[kind + "QueryParamsAttachment"] = attachment;
                    request.BladeSpecificData[kind + "QueryParamsKey"] = secureKey;
                }
            }

            // Both ids are requested, so both values come back when the attachment holds them.
            List<string> ids = new List<string>(plain.Keys);
            Dictionary<string, string> values;
            CommandQueryParamsStore.Instance.ExtractQueryParams("Job1", request);
            CommandQueryParamsStore.Instance.TryGetQueryParams("Job1", ids, out values);
            Print("Command store", values);
            // Drops Job1 from the Command store once its values are printed.
            CommandQueryParamsStore.Instance.RemoveQueryParams("Job1");

            ScriptQueryParamsStore.Instance.ExtractQueryParams("Job1", request);
            // The Script store's lookup takes a key helper, and PlainKeyHelper returns the key as
            // stored.
            ScriptQueryParamsStore.Instance.TryGetQueryParams("Job1", ids, new PlainKeyHelper(), out values);
            Print("Script store", values);
            ScriptQueryParamsStore.Instance.RemoveQueryParams("Job1");
            return 0;
        }

        static void Print(string store, Dictionary<string, string> values)
        {
            // Dictionary order is not guaranteed, so the lines may come out in any order.
            foreach (KeyValuePair<string, string> kvp in values)
            {
                Console.WriteLine("{0}: {1} = {2}", store, kvp.Key, kvp.Value);
            }
        }
    }
}

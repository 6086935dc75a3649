/*
 * Carries a file through XML serialization. Writing first puts a Filename attribute, then
 * gzip-compresses the file into a scratch file and writes it as base64 in Chunk elements of at
 * most 10240 bytes each. Reading decodes every Chunk into a scratch file, then decompresses it
 * into a new temporary file that this object owns. When the object owns its file, Dispose hands
 * the path to FileDeleteSubsystem.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Alvovio.CCS.Common.Xml;

namespace Alvovio.CCS.Common.IO {
    [XmlRoot("SerializedFile")]
    public class SerializedFile : IXmlSerializable, IDisposable
    {
        private const string A_FILENAME = "Filename";
        private const string E_CHUNK = "Chunk";

        public static readonly string XmlRootElement = "SerializedFile";

        private string _filename;
        private string _fqFilename;
        private bool _ownsContent;

        public SerializedFile() {}

        /// <summary>
        /// The path must exist at construction. ownsContent decides whether Dispose submits the
        /// file for deletion.
        /// </summary>
        public SerializedFile(string fqFilename, bool ownsContent) {
            _fqFilename = fqFilename;
            if (!File.Exists(_fqFilename)) {
                throw new FileNotFoundException();
            }
            _ownsContent = ownsContent;
            _filename = Path.GetFileName(fqFilename);
        }

        public SerializedFile(string fqFilename) : this(fqFilename, false) {}

        public string Filename
        {
            get
            {
                return _filename;
            }
        }

        public Stream Content
        {
            get
            {
                // Each read opens a new FileStream that the caller must dispose. Before a path is
                // set, as after the parameterless constructor, there is no file to open.
                return new FileStream(_fqFilename, FileMode.Open, FileAccess.Read);
            }
        }

        public void Dispose() {
            if (_ownsContent) {
                FileDeleteSubsystem.Instance().Submit(_fqFilename);
            }
        }

        public XmlSchema GetSchema() {
            // Not used
            return null;
        }

        public void ReadXml(XmlReader reader) {
            _filename = XmlUtil.GetAttributeWithDefault(reader, A_FILENAME, string.Empty);

            using (AutoCleanupTempFilename tempFilename = new AutoCleanupTempFilename())
            using (FileStream tempStorageStream = new FileStream(tempFilename.Filename, FileMode.Create, FileAccess.ReadWrite))
            {
                XmlElementDispatcher dispatcher = new XmlElementDispatcher();
                dispatcher.AddHandler(E_CHUNK, new ElementHandler(ReadChunk));
                dispatcher.Dispatch(reader, tempStorageStream);
                // The rewind is needed because writing the chunks left the position at the end;
                // without it, decompression would read nothing.
                tempStorageStream.Seek(0, SeekOrigin.Begin);
                _fqFilename = Utility.GetTempFilename();
                using (FileStream uncompressedStream = new FileStream(_fqFilename, FileMode.Create, FileAccess.Write)) {
                    // Ownership is taken as soon as the new file exists, so Dispose submits it for
                    // deletion.
                    _ownsContent = true;
                    // This GZipStream is not told to leave the scratch stream open, so disposing
                    // it closes that stream too.
                    using (GZipStream compressedStream = new GZipStream(tempStorageStream, CompressionMode.Decompress)) {
                        Utility.CopyStream(compressedStream, uncompressedStream);
                    }
                }
            }
        }

        private void ReadChunk(XmlReader reader, string elementName, params object[] args)
        {
            Stream tempStorageStream = null;
            // args[0] is the stream given to Dispatch; with no argument the call fails at once.
            if (args.Length >= 1)
            {
                tempStorageStream = (Stream) args[0];
            }
            else
            {
                throw new InvalidOperationException();
            }

            // Skips nodes up to the first text or CDATA node, or up to the chunk's end. Decoded
            // bytes are appended at the stream's position, so the chunks join in document order.
            while (!XmlUtil.IsEndElement(reader, elementName) && !IsContentElement(reader))
            {
                reader.Read();
            }
            if (IsContentElement(reader)) {
                XmlUtil.Base64ToStream(reader, tempStorageStream);
            }
            XmlUtil.SkipElement(reader, elementName);
        }

        /// <summary>
        /// Attributes must be written before any child element, so the filename goes first.
        /// </summary>
        public void WriteXml(XmlWriter writer) {
            // Attributes
            writer.WriteAttributeString(A_FILENAME, _filename);

            // Content
            WriteContent(writer);
        }

        private void WriteContent(XmlWriter writer) {
            using (AutoCleanupTempFilename tempFilename = new AutoCleanupTempFilename())
            using (FileStream tempStorageStream = new FileStream(tempFilename.Filename, FileMode.Create, FileAccess.ReadWrite)) {
                using (FileStream sourceStream = new FileStream(_fqFilename, FileMode.Open, FileAccess.Read))
                using (GZipStream compressedStream = new GZipStream(tempStorageStream, CompressionMode.Compress, true)) {
                    Utility.CopyStream(sourceStream, compressedStream);
                }

                // Example: 25000 compressed bytes give chunks of 10240, 10240 and 4520 bytes.
                const int bufferSize = 10240;
                byte[] buffer = new byte[bufferSize];
                int bytesRead = 0;
                tempStorageStream.Seek(0, SeekOrigin.Begin);
                while ((bytesRead = tempStorageStream.Read(buffer, 0, bufferSize)) > 0) {
                    WriteChunk(writer, buffer, bytesRead);
                }
            }
        }

        private void WriteChunk(XmlWriter writer, byte[] data, int length) {
            using (new XmlElementWriter(writer, E_CHUNK)) {
                writer.WriteBase64(data, 0, length);
            }
        }

        private void CompressToStream(Stream stream) {
            using (GZipStream compressedStream = new GZipStream(stream, CompressionMode.Compress, true)) {
                Utility.CopyStream(stream, compressedStream);
            }
        }

        public bool IsContentElement(XmlReader reader) {
            return reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.CDATA;
        }

        public static XmlSerializer Serializer
        {
            get
            {
                // A new serializer is built on each access.
                return new XmlSerializer(typeof(SerializedFile));
            }
        }
    }
}

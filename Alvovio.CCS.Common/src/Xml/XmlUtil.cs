using System.IO;
using System.Xml;

namespace Alvovio.CCS.Common.Xml
{
    /// <summary>
    /// XmlReader helpers.
    /// </summary>
    public static class XmlUtil
    {
        /// <summary>
        /// The attribute of the current element, or the default when it is missing.
        /// </summary>
        public static string GetAttributeWithDefault(XmlReader reader, string attributeName, string defaultValue)
        {
            return reader.GetAttribute(attributeName) ?? defaultValue;
        }

        /// <summary>
        /// True at the end tag of the named element, or at the element written empty, which is its
        /// own end.
        /// </summary>
        public static bool IsEndElement(XmlReader reader, string elementName)
        {
            return (reader.NodeType == XmlNodeType.EndElement || (reader.NodeType == XmlNodeType.Element && reader.IsEmptyElement))
                && reader.LocalName == elementName;
        }

        /// <summary>
        /// Decodes the base64 content at the reader's position into the stream.
        /// </summary>
        public static void Base64ToStream(XmlReader reader, Stream stream)
        {
            byte[] buffer = new byte[4096];
            int bytesRead;
            while ((bytesRead = reader.ReadContentAsBase64(buffer, 0, buffer.Length)) > 0)
            {
                stream.Write(buffer, 0, bytesRead);
            }
        }

        /// <summary>
        /// Moves the reader past the end of the named element, from its start tag or from anywhere
        /// inside it.
        /// </summary>
        public static void SkipElement(XmlReader reader, string elementName)
        {
            while (!reader.EOF && !IsEndElement(reader, elementName))
            {
                reader.Read();
            }
            reader.Read();
        }
    }
}

using System;
using System.Xml;

namespace Alvovio.CCS.Common.Xml
{
    /// <summary>
    /// Writes an element's start tag on construction and its end tag on Dispose.
    /// </summary>
    public sealed class XmlElementWriter : IDisposable
    {
        private XmlWriter _writer;

        public XmlElementWriter(XmlWriter writer, string elementName)
        {
            _writer = writer;
            _writer.WriteStartElement(elementName);
        }

        public void Dispose()
        {
            if (_writer != null)
            {
                _writer.WriteEndElement();
                _writer = null;
            }
        }
    }
}

/*
 * A named record holding a Uri, a version-style Revision and a case-insensitive string map, with
 * its own XML form through IXmlSerializable. Name is an alias for Uri, so it can be kept in
 * name-keyed stores such as DictionaryDataStore. WriteXml writes Uri and Revision as attributes
 * and each Data entry as a child of a Data element named by its key; ReadXml dispatches that same
 * shape back.
 */
namespace Alvovio.CCS.Common.DataStore
{
    using System;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using System.Collections.Generic;
    using Alvovio.CCS.Common.Xml;
    using Alvovio.CCS.Common.Collections.Generic;

    [XmlRoot("DataStoreObject")]
    public class DataStoreObject 
        : IDataStoreObject 
        , INamedObject
        , System.Xml.Serialization.IXmlSerializable
    {
        public DataStoreObject()
            : base()
        {
        }

        public DataStoreObject(string objectUri)
            : base()
        {
            this._Uri = objectUri;
        }

        private string _Uri = null;

        public string Uri
        {
            get
            {
                return this._Uri;
            }
            set
            {
                this._Uri = value;
            }
        }

        /// <summary>
        /// Held as System.Version and starting at "1.0". The setter parses its input, so "2.1.3" is
        /// accepted while a null or malformed string throws.
        /// </summary>
        private Version _Revision = new Version("1.0");

        public string Revision
        {
            get
            {
                return this._Revision.ToString();
            }
            set
            {
                this._Revision = new Version(value);
            }
        }

        /// <summary>
        /// Keys ignore case, so "Host" and "HOST" are one entry. Data returns this dictionary
        /// itself, so callers edit it directly.
        /// </summary>
        private IDictionary<string, string> _Data = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        public IDictionary<string, string> Data
        {
            get
            {
                return this._Data;

            }
        }


        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            XmlElementDispatcher d = new XmlElementDispatcher();

            d.AddAttributeHandler("Uri", delegate(XmlReader _reader, string attributeName, string attributeValue, object[] args)
            {
                this.Uri = attributeValue;
            }
                );

            d.AddAttributeHandler("Revision", delegate(XmlReader _reader, string attributeName, string attributeValue, object[] args)
            {
                this.Revision = attributeValue;
            }
                );

            d.AddElementHandler("Data", delegate(XmlReader dataReader, string dataElementName, object[] dataArgs)
            {
                XmlElementDispatcher nestedD = new XmlElementDispatcher();
                // Any element inside Data becomes an entry: <Data><Host>x</Host></Data> is meant
                // to give Data["Host"] = "x".
                nestedD.SetUnknownElementHandler(delegate(XmlReader _reader, string elementName, object[] _args)
                {
                    // Moves from the start tag to the element's content so Value holds its text.
                    _reader.Read();
                    this.Data[elementName] = _reader.Value;
                });
                nestedD.Dispatch(reader);
            });

            d.Dispatch(reader);
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Uri", this.Uri);
            writer.WriteAttributeString("Revision", this.Revision);

            using (XmlElementWriter dataElem = new XmlElementWriter(writer, "Data"))
            {
                foreach (KeyValuePair<string, string> kvp in this.Data)
                {
                    // Each key becomes an element name, so keys must be valid XML names; a key
                    // with a space cannot be written.
                    using (XmlElementWriter settingElem = new XmlElementWriter(writer, kvp.Key))
                    {
                        writer.WriteValue(kvp.Value);
                    }
                }
            }
        }

        #endregion

        #region INamedObject Members

        /// <summary>
        /// Reads and writes Uri, so renaming an object changes its Uri.
        /// </summary>
        public string Name
        {
            get
            {
                return this.Uri;
            }
            set
            {
                this.Uri = value;
            }
        }

        #endregion
    }
}

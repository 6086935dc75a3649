/*
 * Holds data store configuration as a case-insensitive string map whose ObjectFQN entry names the
 * store type DataStoreFactory loads. ReadXml takes every attribute of the Datastore element as a
 * setting and turns a nested Datastore element into NestedDataStore. Attribute values of the form
 * {appsettings.Key} are replaced with that key's value from the application's appSettings. Writing
 * is not supported.
 */
namespace Alvovio.CCS.Common.DataStore
{
    using System;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.Collections.Generic;
    using Alvovio.CCS.Common.Reflection;
    using Alvovio.CCS.Common.Xml;
    using Alvovio.CCS.Common.RegexHelper;
    using System.Text.RegularExpressions;
    using Alvovio.CCS.Common.Collections.Generic;
    using Alvovio.CCS.Common.Logging;

    [XmlRoot("Datastore")]
    public class DataStoreSettings : IDataStoreSettings, IXmlSerializable
    {
        private IDataStoreSettings _NestedDataStore;

        /// <summary>
        /// Defaults to the in-memory DictionaryDataStore of INamedObject, named by its
        /// assembly-qualified name.
        /// </summary>
        public DataStoreSettings()
            : this(typeof(DictionaryDataStore<INamedObject>).AssemblyQualifiedName)
        {
        }

        private IDictionary<string, string> _Settings = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        public DataStoreSettings(string objectFQN)
        {
            this._Settings["ObjectFQN"] = objectFQN;
        }

        public DataStoreSettings(string objectFQN, KeyValuePair<string, string>[] settings)
        {
            this._Settings["ObjectFQN"] = objectFQN;

            foreach (KeyValuePair<string, string> kvp in settings)
            {
                // Add throws ArgumentException on a duplicate, so an "ObjectFQN" entry, in any
                // case, collides with the value set above.
                _Settings.Add(kvp);
            }
        }

        public string ObjectFQN
        {
            get { return this._Settings["ObjectFQN"];}
        }

        public IDictionary<string, string> Settings
        {
            // Returns a copy built with the default comparer, so changes do not reach this object
            // and lookups on the copy are case-sensitive.
            get { return new Dictionary<string, string>(this._Settings); }
        }

        public IDataStoreSettings NestedDataStore
        {
            get
            {
                return this._NestedDataStore;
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

            d.SetUnknownAttributeHandler(delegate(XmlReader attributeReader, string attributeName, string attributeValue, object[] args)
            {
                try
                {
                    // "{AppSettings.ConnStr}" captures Section "AppSettings" and Key "ConnStr".
                    // The greedy Section makes "{a.b.c}" give Section "a.b" and Key "c". Sections
                    // other than appsettings keep the raw value, braces included, and a missing
                    // appSettings key stores null.
                    Dictionary<string, string> substitutionParams = RegexHelper.GetCaptures(attributeValue, new Regex(@"\{(?<Section>.+)\.(?<Key>.+)\}", RegexOptions.IgnoreCase));
                    if (substitutionParams.Count > 0)
                    {
                        string section = substitutionParams["Section"].ToLower();
                        if (section == "appsettings")
                        {
                            attributeValue = System.Configuration.ConfigurationManager.AppSettings[substitutionParams["Key"]];
                        }
                    }
                    _Settings[attributeName] = attributeValue;
                }
                catch (Exception ex)
                {
                    // A failing attribute is logged and skipped, and reading goes on with the
                    // others.
                    new LogHelper("Configuration").Summary.Error(ex, "Error while processing DataStore settings. Ignoring setting: {0} = {1}", attributeName, attributeValue);
                }
            }
            );

            d.AddElementHandler("Datastore", delegate(XmlReader elementReader, string elementName, object[] elementArgs)
            {
                // Deserializing a DataStoreSettings calls ReadXml again, so nesting can go to any
                // depth; only the last nested element read is kept.
                XmlSerializer serializer = new XmlSerializer(typeof(DataStoreSettings));
                this._NestedDataStore = (DataStoreSettings)serializer.Deserialize(reader);
            });

            d.Dispatch(reader);
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // Always throws, so serializing this type with XmlSerializer fails.
            throw new NotSupportedException("Writing DataStore settings is not supported.");
        }

        #endregion
    }
}

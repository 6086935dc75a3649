/*
 * Makes a Dictionary usable with XmlSerializer, which cannot serialize dictionaries, by exposing
 * it as an array of XmlPair structs. Reading DataXml builds that array from the entries, and
 * assigning DataXml clears the dictionary and refills it from the pairs.
 */
using System;
using System.Collections.Generic;

using S = System.Xml.Serialization;

namespace Alvovio.CCS.Common.Collections.Generic
{
    [S.XmlRoot("XmlPair")]
    [Serializable]
    public struct XmlPair<K, V>
    {
        /// <summary>
        /// Key and value are written as XML attributes, so K and V must be types XmlSerializer can
        /// write as attributes.
        /// </summary>
        [S.XmlAttribute("Key")]
        public K _key;

        [S.XmlAttribute("Value")]
        public V _value;

        public XmlPair(K key, V val)
        {
            this._key = key;
            this._value = val;
        }

        public XmlPair(KeyValuePair<K, V> kvp)
        {
            this._key = kvp.Key;
            this._value = kvp.Value;
        }

        public void Set(K key, V val)
        {
            this._key = key;
            this._value = val;
        }
    }

    [S.XmlRoot("XmlDictionary")]
    [Serializable]
    public class XmlDictionary<K, V>
    {
        [S.XmlIgnore]
        private Dictionary<K, V> _data;

        public XmlDictionary(IEqualityComparer<K> comparer)
        {
            this._data = new Dictionary<K, V>(comparer);
        }

        public XmlDictionary()
        {
            this._data = new Dictionary<K, V>();
        }

        [S.XmlIgnore]
        public IDictionary<K, V> Data
        {
            get { return this._data; }
        }

        [S.XmlArray("Data")]
        [S.XmlArrayItem("XmlPair")]
        public XmlPair<K, V>[] DataXml
        {
            get
            {
                XmlPair<K, V>[] retVal = new XmlPair<K, V>[this._data.Count];
                int i = 0;
                foreach (KeyValuePair<K, V> kvp in this._data)
                {
                    // Indexing an array of structs gives the element itself, not a copy, so Set
                    // fills the slot in place.
                    retVal[i++].Set(kvp.Key, kvp.Value);
                }
                return retVal;
            }
            set
            {
                // Clear keeps the same dictionary and its comparer. A repeated key in the incoming
                // array makes Dictionary.Add throw partway through.
                this._data.Clear();
                foreach (XmlPair<K, V> pair in value)
                {
                    this._data.Add(pair._key, pair._value);
                }
            }
        }
    }
}

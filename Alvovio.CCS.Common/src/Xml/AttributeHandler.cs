/*
 * Callback for one XML attribute: the reader, attribute name, value, and extra arguments.
 */
using System.Xml;

namespace Alvovio.CCS.Common.Xml
{
    public delegate void AttributeHandler(XmlReader reader, string attributeName, string attributeValue, params object[] args);
}

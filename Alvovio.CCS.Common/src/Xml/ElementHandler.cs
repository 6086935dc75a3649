/*
 * Callback for one XML element: the reader, element name, and extra arguments.
 */
using System.Xml;

namespace Alvovio.CCS.Common.Xml
{
    public delegate void ElementHandler(XmlReader reader, string elementName, params object[] args);
}

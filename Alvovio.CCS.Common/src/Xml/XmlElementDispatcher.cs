/*
 * Drives an XmlReader through one element with callbacks registered by name beforehand. Dispatch
 * first passes each attribute to its handler. It then walks the children one depth below, calling
 * the element handler at each child start tag. After each handler it realigns the reader, so the
 * next sibling is read whatever the handler left behind. Registering a name again replaces its
 * handler.
 */
using System.Collections.Generic;
using System.Xml;

namespace Alvovio.CCS.Common.Xml
{
    /// <summary>
    /// Reads one element: calls a handler for each of its attributes and each of its child
    /// elements, then consumes its end tag. Unhandled children are skipped.
    /// </summary>
    public class XmlElementDispatcher
    {
        private const string XmlnsNamespace = "http://www.w3.org/2000/xmlns/";

        private readonly Dictionary<string, AttributeHandler> _attributeHandlers = new Dictionary<string, AttributeHandler>();
        private readonly Dictionary<string, ElementHandler> _elementHandlers = new Dictionary<string, ElementHandler>();
        private AttributeHandler _unknownAttributeHandler;
        private ElementHandler _unknownElementHandler;

        public void AddAttributeHandler(string attributeName, AttributeHandler handler)
        {
            _attributeHandlers[attributeName] = handler;
        }

        public void AddElementHandler(string elementName, ElementHandler handler)
        {
            _elementHandlers[elementName] = handler;
        }

        /// <summary>
        /// Same as AddElementHandler.
        /// </summary>
        public void AddHandler(string elementName, ElementHandler handler)
        {
            AddElementHandler(elementName, handler);
        }

        public void SetUnknownAttributeHandler(AttributeHandler handler)
        {
            _unknownAttributeHandler = handler;
        }

        public void SetUnknownElementHandler(ElementHandler handler)
        {
            _unknownElementHandler = handler;
        }

        /// <summary>
        /// The reader must stand on the element's start tag; it is left after the end tag. A child
        /// handler may consume its element or stop anywhere inside it.
        /// </summary>
        public void Dispatch(XmlReader reader, params object[] args)
        {
            reader.MoveToContent();
            while (reader.MoveToNextAttribute())
            {
                AttributeHandler attributeHandler;
                // Attributes are matched by their qualified Name, while elements below are matched
                // by LocalName.
                if (!_attributeHandlers.TryGetValue(reader.Name, out attributeHandler))
                {
                    // Namespace declarations reach a handler only when registered by name; the
                    // unknown handler never sees them.
                    attributeHandler = (reader.NamespaceURI == XmlnsNamespace) ? null : _unknownAttributeHandler;
                }
                if (attributeHandler != null)
                {
                    attributeHandler(reader, reader.Name, reader.Value, args);
                }
            }
            reader.MoveToElement();

            // An empty element has no end tag, so one read moves past it.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            int depth = reader.Depth;
            reader.Read();
            // Stops only at the end tag at this element's own depth, so end tags of nested
            // children do not end the loop.
            while (!reader.EOF && !(reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth))
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    reader.Read();
                    continue;
                }

                ElementHandler elementHandler;
                if (!_elementHandlers.TryGetValue(reader.LocalName, out elementHandler))
                {
                    elementHandler = _unknownElementHandler;
                }
                if (elementHandler == null)
                {
                    reader.Skip();
                    continue;
                }

                int childDepth = reader.Depth;
                elementHandler(reader, reader.LocalName, args);
                // For example, with the parent at depth 0 and the child at depth 1: a handler that
                // stops on the child's text at depth 2 leaves the reader there. This loop reads on
                // to the child's end tag at depth 1, and the check below consumes that tag.
                while (!reader.EOF && reader.Depth > childDepth)
                {
                    reader.Read();
                }
                if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == childDepth)
                {
                    reader.Read();
                }
            }
            // Consumes this element's own end tag.
            reader.Read();
        }
    }
}

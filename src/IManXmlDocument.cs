/*
 * Builds an XML document that starts with a version 1.0 UTF-8 declaration and offers factories for
 * IMPORTS, IMPORT, VIEWS, VIEW and FIELD elements. Each factory creates its element in this
 * document but does not attach it, so the caller decides where it goes in the tree.
 * AppendFieldElements is the one helper that attaches elements, adding a FIELD child to the given
 * parent for each id.
 */
using System.Collections.Generic;
using System.Xml;

namespace ObviNo.Connectors45.DBF
{
    public class IManXmlDocument:XmlDocument
    {
        public IManXmlDocument()
        {
            // The declaration is appended in the constructor, so it is always the document's first
            // child and any root element must come after it.
            var xmldecl = CreateXmlDeclaration("1.0", "utf-8", null);
            AppendChild(xmldecl);
        }

        /// <summary>
        /// Each attribute is written only when its argument has text. With the defaults,
        /// NewElement("VIEWS") gives a bare element with no attributes.
        /// </summary>
        public XmlElement NewElement(string nodeName, string nameAttribute = "", string typeAttribute = "", string valueAttribute = "")
        {
            var el = CreateElement(nodeName);
            if (!string.IsNullOrEmpty(nameAttribute))
            {
                el.SetAttribute("name", nameAttribute);
            }
            if (!string.IsNullOrEmpty(typeAttribute))
            {
                el.SetAttribute("type", typeAttribute);
            }
            // The name and type checks also skip null, but this one skips only the empty string.
            if (valueAttribute != "")
            {
                el.SetAttribute("value", valueAttribute);
            }
            return el;
        }

        public XmlElement NewImportsElement()
        {
            return NewElement("IMPORTS");
        }

        /// <summary>
        /// Unlike NewElement, all three attributes are always written here, even when a value is
        /// empty.
        /// </summary>
        public XmlElement NewImportElement(string id, string updateOperation, string name)
        {
            var el = CreateElement("IMPORT");

            el.SetAttribute("id", id);
            el.SetAttribute("updateoperation", updateOperation);
            el.SetAttribute("name", name);

            return el;
        }

        public XmlElement NewViewsElement()
        {
            return NewElement("VIEWS");
        }

        public XmlElement NewViewElement(string parentId, string id, string mandatory, string name)
        {
            var el = CreateElement("VIEW");

            el.SetAttribute("parentid", parentId);
            el.SetAttribute("id", id);
            el.SetAttribute("mandatory", mandatory);
            el.SetAttribute("name", name);

            return el;
        }

        public XmlElement NewFieldElement(string id)
        {
            var el = CreateElement("FIELD");
            el.SetAttribute("id", id);

            return el;
        }

        /// <summary>
        /// Fields are appended in list order, and a duplicate id gives a duplicate FIELD element.
        /// </summary>
        public void AppendFieldElements(XmlElement parent, List<string> fields)
        {
            foreach (var field in fields)
            {
                parent.AppendChild(NewFieldElement(field));
            }
        }
    }
}

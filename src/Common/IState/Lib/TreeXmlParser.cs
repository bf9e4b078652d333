using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using Intel.DAL.Common.BinaryUtilities;

namespace Intel.DAL.Common.IState.Lib
{
    /// <summary>
    /// Builds a tree, through a factory, from the XML that IStateNav.ToXml writes:
    /// &lt;V _name _instances _indices _map _customid&gt; holding &lt;_tag key value/&gt;s and child &lt;V&gt;s.
    /// A child without _map is adopted; _value and the root's _instances and _map are not read.
    /// </summary>
    public class TreeXmlParser
    {
        private readonly IStateFactory factory;

        public TreeXmlParser(IStateFactory factory)
        {
            this.factory = factory;
        }

        /// <summary>
        /// When set, a contiguous ascending map becomes an IndexListOffsetSize63.
        /// </summary>
        public bool Use63BitMaps { get; set; }

        /// <summary>
        /// Reads the tree at the reader's current element and returns a navigator at its root.
        /// </summary>
        public IStateNav CreateTreeFromXml(XmlReader reader)
        {
            reader.MoveToContent();
            XElement root = (XElement)XNode.ReadFrom(reader);
            if (root.Name != "V")
            {
                throw new XmlException("A tree's root element must be <V>, not <" + root.Name + ">.");
            }
            return factory.CreateNavAtFirstInstances(CreateVertex(root));
        }

        private IStateVertex CreateVertex(XElement element)
        {
            Dictionary<string, string> tags = new Dictionary<string, string>();
            foreach (XElement tag in element.Elements("_tag"))
            {
                tags[(string)tag.Attribute("key")] = (string)tag.Attribute("value");
            }
            string customId = (string)element.Attribute("_customid");
            IStateVertex vertex = factory.CreateVertex(List(element, "_indices"), null, tags,
                customId == null ? 0 : Convert.ToInt32(customId, 16), (string)element.Attribute("_name"));
            foreach (XElement child in element.Elements("V"))
            {
                factory.AddChild(vertex, CreateVertex(child), (string)child.Attribute("_name"),
                    List(child, "_instances"), Map(child), null, null);
            }
            return vertex;
        }

        private IndexList Map(XElement element)
        {
            IndexList map = List(element, "_map");
            if (Use63BitMaps && map != null && map.RangeCount == 1 && map.IsAscending)
            {
                return new IndexListOffsetSize63(map.GetMinIndex(), map.LongCount);
            }
            return map;
        }

        private static IndexList List(XElement element, string attribute)
        {
            string text = (string)element.Attribute(attribute);
            return text == null ? null : new IndexListStandard(text, EIndexListFactorySide.Standard);
        }
    }
}

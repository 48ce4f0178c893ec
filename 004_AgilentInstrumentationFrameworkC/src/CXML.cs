/*
 * Reads attributes from XML nodes, with a fallback through a shared style tree. GetAttribute
 * returns an attribute's value or an empty string. ContainAttribute and GetAttributeData first
 * check the node itself. If StyleNode is set, they then follow a style attribute of the form
 * text#name to the first descendant of StyleNode whose element name is the part after '#', and
 * check that node's attributes instead. Every method turns any exception into an empty string or
 * false.
 */
using System;

using System.Xml;

namespace Agilent.Instrumentation.Framework.Core
{
    public static class CXML
    {
        #region " X M L   P r o p e r t y "
        /// <summary>
        /// Gets the style node.
        /// </summary>
        /// <value>The style node.</value>
        private static XmlNode _xmlNode = null;
        /// <summary>
        /// Root that the style fallback searches; while it is null, ContainAttribute and
        /// GetAttributeData only look at the node itself.
        /// </summary>
        public static XmlNode StyleNode
        {
            get { return _xmlNode; }
            set { _xmlNode = value; }
        }
        #endregion

        #region " X M L   M e t h o d "

        /// <summary>
        /// Extension method. Comment and text nodes give an empty string; otherwise the attributes
        /// are scanned for an exact, case-sensitive name match. No attributes, no match or any
        /// exception also give an empty string, so an empty value and a missing attribute look the
        /// same to callers.
        /// </summary>
        public static string GetAttribute(this XmlNode n, string strPropertyName)
        {
            // If we dont have it return empty string
            try
            {
                if (n.NodeType == XmlNodeType.Comment || n.NodeType == XmlNodeType.Text)
                {
                    return "";
                }

                if (n.Attributes.Count > 0)
                {
                    int count = n.Attributes.Count;
                    for (int i = 0; i < count; i++)
                    {
                        XmlNode attr = n.Attributes.Item(i);

                        if (attr.Name == strPropertyName)
                        {
                            return n.Attributes.GetNamedItem(strPropertyName).Value;
                        }
                    }

                    return "";
                }
                else
                {
                    return "";
                }
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// Matches by substring, so AttributeName "width" is also found in an attribute named
        /// "borderwidth".
        /// </summary>
        public static bool ContainAttribute(XmlNode n, string AttributeName)
        {
            string sid = "";
            try
            {
                foreach (XmlAttribute xAttribute in n.Attributes)
                {
                    if (xAttribute.Name.IndexOf(AttributeName) != -1)
                    {
                        return true;
                    }
                }
                if (_xmlNode == null)   return false;
                string strStyle = n.GetAttribute("style");
                if (strStyle != "")
                {
                    if (strStyle.IndexOf("#") != -1)
                    {
                        // For style "s#Title" this takes "Title" and selects the first descendant
                        // element named Title. If there is none, the dereference throws and the
                        // catch returns false.
                        sid = strStyle.Substring(strStyle.IndexOf("#") + 1);
                        XmlAttributeCollection xac = _xmlNode.SelectSingleNode(".//" + sid).Attributes;
                        
                        foreach (XmlAttribute xAttribute in xac)
                        {
                            if(xAttribute.Name.IndexOf(AttributeName)!=-1)
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        public static string GetAttributeData(XmlNode n, string AttributeValue)
        {
            string strValue = "";
            string sID = "";
            try
            {
                // A direct attribute wins over the style node; if neither has the attribute, or
                // the lookup throws, the result is an empty string.
                if (n.Attributes[AttributeValue]!=null)
                {
                    strValue = n.Attributes[AttributeValue].Value;
                }
                else
                {
                    if (_xmlNode != null)
                    {
                        string strStyle = n.GetAttribute("style");
                        if (strStyle != "")
                        {
                            if (strStyle.IndexOf("#") != -1)
                            {
                                sID = strStyle.Substring(strStyle.IndexOf("#") + 1);
                                if (_xmlNode.SelectSingleNode(".//" + sID).Attributes[AttributeValue] != null)
                                {
                                    strValue = _xmlNode.SelectSingleNode(".//" + sID).Attributes[AttributeValue].Value;
                                }
                            }
                        }
                    }
                }
                return strValue;
            }
            catch (Exception ex)
            {
                return strValue;
            }
        }
        #endregion
    }
}

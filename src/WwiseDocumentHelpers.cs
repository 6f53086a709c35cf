/*
 * Finds or creates an element's PropertyList, then adds or updates a Property keyed by name,
 * holding a ValueList whose Value entries are keyed by platform. New elements are placed so that
 * PropertyList follows ExcludedPlatformList or Comment and ValueList comes first in its Property.
 * Existing values are replaced only when the caller asks for it.
 */
using System;
using System.Xml;
using System.Xml.XPath;

namespace MigrationLib
{
    /// <summary>
    /// Provide helpers API to ease access to schemas elements
    /// </summary>
    internal class WwiseDocumentHelpers
    {
        /// <summary>
        /// get the navigator on the 'PropertyList' node
        /// </summary>
        /// <param name="in_navigator">current position in xml document</param>
        /// <returns>navigator to 'PropertyList'</returns>
        public static XPathNavigator GetPropertyListNavigator(XPathNavigator in_navigator)
        {
            // The search works on a clone, so the caller's navigator never moves.
            XPathNavigator propertyListNav = in_navigator.Clone();
            if (!propertyListNav.MoveToChild("PropertyList", ""))
            {
                // The new list goes after ExcludedPlatformList if present, otherwise after
                // Comment, otherwise as the first child.
                XPathNavigator insertAfterElement = in_navigator.SelectSingleNode(XPathExpressionsCache.Get["ExcludedPlatformList"]);
                if (insertAfterElement == null)
                {
                    insertAfterElement = in_navigator.SelectSingleNode(XPathExpressionsCache.Get["Comment"]);
                }

                if (insertAfterElement != null)
                {
                    insertAfterElement.InsertElementAfter("", "PropertyList", "", null);
                }
                else
                {
                    propertyListNav.PrependChildElement("", "PropertyList", "", null);
                }

                propertyListNav.MoveToChild("PropertyList", "");
            }

            return propertyListNav;
        }

        /// <summary>
        /// Add a property in the 'PropertyList' node
        /// </summary>
        /// <param name="in_propertyListNav">navigator to 'PropertyList' node</param>
        /// <param name="in_strName">name of property to add</param>
        /// <param name="in_strType">type of property to add</param>
        /// <param name="in_strValue">value of property to add</param>
        /// <param name="in_strPlatform">platform of the property to add</param>
        public static void AddProperty(XPathNavigator in_propertyListNav, string in_strName, string in_strType, string in_strValue, string in_strPlatform)
        {
            // The update flag is false, so an existing value for the same platform is kept
            // unchanged.
            AddOrUpdateProperty(in_propertyListNav, in_strName, in_strType, in_strValue, in_strPlatform, false);
        }

        /// <summary>
        /// Add or update a property in the 'PropertyList' node
        /// </summary>
        /// <param name="in_propertyListNav">navigator to 'PropertyList' node</param>
        /// <param name="in_strName">name of property to add</param>
        /// <param name="in_strType">type of property to add</param>
        /// <param name="in_strValue">value of property to add</param>
        /// <param name="in_strPlatform">platform of the property to add</param>
        /// <param name="in_bUpdateValueIfExists">force value update of the property if true</param>
        public static void AddOrUpdateProperty(XPathNavigator in_propertyListNav, string in_strName, string in_strType, string in_strValue, string in_strPlatform, bool in_bUpdateValueIfExists)
        {
            // The name is placed inside the XPath text, so each distinct name adds a new entry to
            // the expression cache.
            XPathNavigator propertyListItemNav = in_propertyListNav.SelectSingleNode(XPathExpressionsCache.Get["Property[@Name='" + in_strName + "']"]);

            // A new Property holds exactly one Value, for the given platform.
            if (propertyListItemNav == null)
            {
                using (XmlWriter writer = in_propertyListNav.AppendChild())
                {
                    writer.WriteStartElement("Property");
                    writer.WriteAttributeString("Name", in_strName);
                    writer.WriteAttributeString("Type", in_strType);
                    writer.WriteStartElement("ValueList");
                    writer.WriteStartElement("Value");
                    writer.WriteAttributeString("Platform", in_strPlatform);
                    writer.WriteValue(in_strValue);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                } 
            }
            else
            {
                // The navigator moves onto ValueList, creating it as the Property's first child if
                // it is missing. The Type of an existing Property is never changed.
                if (!propertyListItemNav.MoveToChild("ValueList", ""))
                {
                    propertyListItemNav.PrependChildElement("", "ValueList", "", null);
                    propertyListItemNav.MoveToChild("ValueList", "");
                }

                XPathNavigator valueListItemNav = propertyListItemNav.SelectSingleNode(XPathExpressionsCache.Get["Value[@Platform='" + in_strPlatform + "']"]);

                // The platform is new to this property, so its Value is appended to ValueList.
                if (valueListItemNav == null)
                {
                    using (XmlWriter writer = propertyListItemNav.AppendChild())
                    {
                        writer.WriteStartElement("Value");
                        writer.WriteAttributeString("Platform", in_strPlatform);
                        writer.WriteValue(in_strValue);
                        writer.WriteEndElement();
                    }
                }
                else
                {
                    if (in_bUpdateValueIfExists)
                    {
                        valueListItemNav.SetValue(in_strValue);
                    }
                }
            }
        }
    }
}

/*
 * Restructures each AudioFileSource so that its conversion settings live in a custom conversion of
 * its own. Properties other than VolumeOffset are lifted out of the source's PropertyList, an
 * OverrideConversion=True property is added, and a ConversionInfo block with a fresh GUID is
 * inserted right after the PropertyList. The lifted properties (except FixLoopPoints) and any
 * ConversionPluginInfoList are then moved into that block's Conversion. A single navigator is
 * moved and edited in place throughout, so the order of moves matters. The step also removes
 * ConversionSettings from UserProjectSettings in every document at the source schema version.
 */
using System;
using System.Xml.XPath;
using System.Collections.Generic;

namespace MigrationLib.MigrationStep37to38
{
    /// <summary> 
    /// <para>
    /// <strong>Purpose:</strong> Migrate Conversion Settings to support cross-platform.
    /// </para>
    /// </summary>
    class MigrationStep37to38 : MigrationStep
    {
        internal MigrationStep37to38(Migration in_migration)
            : base(in_migration)
        { }

        internal override Int32 TargetSchemaVersion
        {
            get { return 38; }
        }

        internal override bool Migrate()
        {
            foreach (WwiseDocument doc in this.Migration.Documents)
            {
                if (doc.SchemaVersionAsNumber != this.SourceSchemaVersion)
                    continue;
                XPathNodeIterator it = doc.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//AudioFileSource"]);
                foreach (XPathNavigator nav in it)
                {
                    // Holds the outer XML of lifted properties until the new Conversion exists to
                    // receive them.
                    List<String> listOfParams = new List<string>();

                    // Add property list if it does not exist, after the comment when there is one.
                    if (!nav.MoveToChild("PropertyList", ""))
                    {
                        if (nav.MoveToChild("Comment", ""))
                        {
                            nav.InsertAfter("<PropertyList></PropertyList>");
                            // InsertAfter leaves nav on Comment, so MoveToNext is needed to step
                            // onto the new PropertyList.
                            nav.MoveToNext();
                        }
                        else
                        {
                            nav.PrependChild("<PropertyList></PropertyList>");
                            // PrependChild leaves nav on the AudioFileSource, so it must then move
                            // into the new list.
                            nav.MoveToChild("PropertyList", "");
                        }
                    }

                    // Move every property but VolumeOffset out of the source's property list.
                    bool bVolumeOffsetExist = true;
                    // Each pass restarts at the first child, skips leading VolumeOffset entries
                    // and removes the next property. Example: [VolumeOffset, Pitch, FixLoopPoints]
                    // saves Pitch, drops FixLoopPoints, then stops when nothing follows
                    // VolumeOffset. An empty list ends the loop with nav still on PropertyList.
                    while (nav.Name == "PropertyList" && bVolumeOffsetExist && nav.MoveToFirstChild())
                    {
                        while (nav.GetAttribute("Name", "") == "VolumeOffset" && bVolumeOffsetExist)
                        {
                            bVolumeOffsetExist = nav.MoveToNext();
                        }

                        if (bVolumeOffsetExist)
                        {
                            if (nav.GetAttribute("Name", "") != "FixLoopPoints")
                            {
                                listOfParams.Add(nav.OuterXml);
                            }
                            // XPathNavigator.DeleteSelf leaves nav on the parent PropertyList,
                            // which is what lets the next pass start again from the first child.
                            nav.DeleteSelf();
                        }
                        else
                        {
                            // Returns to PropertyList so the code below starts from the same node
                            // on both exit paths.
                            nav.MoveToParent();
                        }
                    }

                    // Written as raw text, whitespace included, as the last child of PropertyList.
                    nav.AppendChild("\r\n\t\t\t<Property Name=\"OverrideConversion\" Type=\"bool\">\r\n\t\t\t\t<ValueList>\r\n\t\t\t\t\t<Value Platform=\"Linked\">True</Value>\r\n\t\t\t\t</ValueList>\r\n\t\t\t</Property>");
                    // Back on the AudioFileSource so that its ConversionPluginInfoList can be
                    // looked up.
                    nav.MoveToParent();
                    String conversionPlugins = string.Empty;
                    // The plugin list is captured as text and deleted here, then appended inside
                    // the new Conversion; when there is no plugin list the string stays empty.
                    if (nav.MoveToChild("ConversionPluginInfoList", ""))
                    {
                        conversionPlugins = nav.OuterXml;
                        nav.DeleteSelf();
                    }
                    nav.MoveToChild("PropertyList", "");
                    // Each source gets a new GUID for its custom Conversion, and the block sits
                    // directly after PropertyList.
                    nav.InsertAfter("\r\n\t<ConversionInfo>\r\n\t\t<CustomConversion Platform=\"Linked\">\r\n\t\t\t<Conversion Name=\"Conversion Settings (Custom)\" ID=\"{"+System.Guid.NewGuid().ToString()+"}\">\r\n\t\t\t\t<PropertyList>\r\n\t\t\t\t</PropertyList>\r\n\t\t\t</Conversion>\r\n\t\t</CustomConversion>\r\n\t</ConversionInfo>");
                    nav.MoveToParent();
                    // Descends into the block just inserted; the && chain stops at the first level
                    // that is missing.
                    if (nav.MoveToChild("ConversionInfo", "") && nav.MoveToChild("CustomConversion", "") && nav.MoveToChild("Conversion", ""))
                    {
                        nav.AppendChild(conversionPlugins);
                        // Lifted properties are appended to the Conversion's own PropertyList in
                        // their original order.
                        if (nav.MoveToChild("PropertyList", ""))
                        {
                            foreach (String str in listOfParams)
                            {
                                nav.AppendChild(str);
                            }
                        }
                    }
                }

                // Migrate ConversionSetting from UserSetting
                it = doc.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//UserProjectSettings"]);

                // Deletes the ConversionSettings element from each UserProjectSettings that has
                // one.
                foreach (XPathNavigator userSettings in it)
                {
                    // DeleteSelf runs only when the move succeeded; otherwise the navigator would
                    // still be on UserProjectSettings itself.
                    if (userSettings.MoveToChild("ConversionSettings", ""))
                        userSettings.DeleteSelf();
                }
            }
            return base.Migrate();
        }
    }
}

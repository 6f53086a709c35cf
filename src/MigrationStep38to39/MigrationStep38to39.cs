/*
 * Rewrites CompanyID from 66 to 256 for plug-ins with PluginID 103 or 110, on both Effect and
 * SharedPropertyList elements, in every document at the source schema version. Other plug-ins
 * under CompanyID 66 keep their value, and documents at other versions are not changed.
 */
using System;
using System.Xml.XPath;

namespace MigrationLib.MigrationStep38to39
{
    /// <summary> 
    /// <para>
    /// <strong>Purpose:</strong> Modify the CompanyID of plug-ins 103 and 110
    /// </para>
    /// </summary>
    class MigrationStep38to39 : MigrationStep
    {
        internal MigrationStep38to39( Migration in_migration )
            : base( in_migration )
        { }

        internal override Int32 TargetSchemaVersion
        {
            get { return 39; }
        }

        internal override bool Migrate()
        {
            foreach (WwiseDocument doc in this.Migration.Documents)
            {
                if (doc.SchemaVersionAsNumber == this.SourceSchemaVersion)
                {
                    XPathNodeIterator it = doc.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//Effect[@CompanyID=\"66\"]"]);
                    foreach (XPathNavigator nav in it)
                    {
                        // Example: CompanyID="66" with PluginID="110" becomes CompanyID="256",
                        // while PluginID="105" under 66 is left as it is.
                        if (nav.GetAttribute("PluginID", "") == "103" || nav.GetAttribute("PluginID", "") == "110")
                        {
                            // MoveToAttribute puts the navigator on the attribute node, so
                            // SetValue changes the attribute's text rather than the element.
                            nav.MoveToAttribute("CompanyID", "");
                            nav.SetValue("256"); // OLD CompanyId 66 -->new 256
                        }
                    }

                    // Conversion plug-in entries carry CompanyID and PluginID on
                    // SharedPropertyList, so the same test and rewrite apply there.
                    XPathNodeIterator itConversionPluginCompanyIdMigration = doc.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//SharedPropertyList[@CompanyID=\"66\"]"]);
                    foreach (XPathNavigator nav in itConversionPluginCompanyIdMigration)
                    {
                        if (nav.GetAttribute("PluginID", "") == "103" || nav.GetAttribute("PluginID", "") == "110")
                        {
                            nav.MoveToAttribute("CompanyID", "");
                            nav.SetValue("256"); // OLD CompanyId 66 -->new 256
                        }
                    }
                }
            }

            return base.Migrate();
        }
    }
}

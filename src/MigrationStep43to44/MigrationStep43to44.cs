/*
 * Turns absolute state overrides of Volume, Pitch, LFEVolume and Lowpass into offsets from the
 * object's own value. This applies to schema 43 documents in the four hierarchy and preset
 * directories. For each State whose "<property>Meaning" value is "1", ConvertAbsoluteProperties
 * removes that Meaning property and the state's own value. It then writes a NotApplicable Real64
 * property holding the state value minus the object's Linked value, and writes nothing when that
 * difference is zero.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using MigrationLib.Logging;

namespace MigrationLib.MigrationStep43to44
{
	class MigrationStep43to44 : MigrationStep
	{
		internal MigrationStep43to44(Migration in_migration) : base(in_migration)
		{ }

		internal override int TargetSchemaVersion
		{
			get
			{
				return 44;
			}
		}

		internal override bool Migrate()
		{
			List<WwiseDocument> documents = this.Migration.Documents;

			foreach (var currentDoc in documents)
			{
				string directory = Path.GetDirectoryName(currentDoc.FileFullPath);

                if (currentDoc.SchemaVersionAsNumber == SourceSchemaVersion)
				{
					if (directory.EndsWith("Actor-Mixer Hierarchy")
						|| directory.EndsWith("Interactive Music Hierarchy")
						|| directory.EndsWith("Master-Mixer Hierarchy")
						|| directory.EndsWith("Presets"))
					{
                        ConvertAbsoluteProperties(currentDoc, "Volume");
                        ConvertAbsoluteProperties(currentDoc, "Pitch");
                        ConvertAbsoluteProperties(currentDoc, "LFEVolume");
                        ConvertAbsoluteProperties(currentDoc, "Lowpass");                    
					}
				}
			}

			return base.Migrate();
		}

        private static void ConvertAbsoluteProperties(WwiseDocument document, string property)
        {
            var toDelete = new List<XPathNavigator>();
            string query = "//State/PropertyList/Property[@Name=\"" + property + "Meaning\"]/ValueList/Value";

            var confs = document.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get[query]);
            foreach (XPathNavigator conf in confs)
            {
                if (conf.Value == "1")
                {
                    conf.MoveToParent();
                    conf.MoveToParent();
                    toDelete.Add(conf.Clone());
                    // This path climbs six levels from the Meaning Property. With the layout
                    // written by the 41-to-42 step
                    // (StateInfo/CustomStateList/CustomState/State/PropertyList), that leads to
                    // the object owning the StateInfo, whose Linked value is read.
                    query = "../../../../../../PropertyList/Property[@Name=\"" + property + "\"]/ValueList/Value[@Platform=\"Linked\"]";
                    var linkProperty = conf.SelectSingleNode(XPathExpressionsCache.Get[query]);
                    // A missing Linked value counts as 0, and so does one that cannot be parsed,
                    // so the state value is then kept unchanged as the offset.
                    double linkValue = 0;
                    if (linkProperty != null)
                    {
                        try
                        {
                            // Text that cannot be parsed falls back to 0. The document's numbers
                            // use '.' as decimal separator whatever the machine's culture.
                            linkValue = double.Parse(linkProperty.Value, CultureInfo.InvariantCulture);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // Moves from the Meaning Property to the state's PropertyList. The first Value
                    // of the state's own <property> is then used, whatever its platform, and its
                    // Property is recorded for removal.
                    conf.MoveToParent();
                    double value = 0;
                    query = "Property[@Name=\"" + property + "\"]/ValueList/Value";
                    var realProperty = conf.SelectSingleNode(XPathExpressionsCache.Get[query]);
                    if (realProperty != null)
                    {
                        try
                        {
                            value = double.Parse(realProperty.Value, CultureInfo.InvariantCulture);
                        }
                        catch (Exception)
                        {
                        }
                        realProperty.MoveToParent();
                        realProperty.MoveToParent();
                        toDelete.Add(realProperty.Clone());
                    }

                    // Example: a state Volume of -6 and a Linked object Volume of -2 give -4,
                    // which is written. If they are equal, the state simply loses its Volume
                    // property.
                    double delta = value - linkValue;
                    if (delta != 0)
                    {
                        using (XmlWriter propertyWriter = conf.AppendChild())
                        {
                            propertyWriter.WriteStartElement("Property");
                            propertyWriter.WriteAttributeString("Name", property);
                            propertyWriter.WriteAttributeString("Type", "Real64");
                            propertyWriter.WriteStartElement("ValueList");
                            propertyWriter.WriteStartElement("Value");
                            propertyWriter.WriteAttributeString("Platform", "NotApplicable");
                            // WriteValue on a double writes the XML number form, which always uses
                            // '.' as the decimal separator.
                            propertyWriter.WriteValue(delta);
                            propertyWriter.WriteEndElement();
                            propertyWriter.WriteEndElement();
                            propertyWriter.WriteEndElement();
                        }
                    }
                }
            }
            // Deletion waits until the loop has finished so the node set being walked is not
            // changed. Both the Meaning Property and the state's original Property are removed.
            foreach (var node in toDelete)
            {
                node.DeleteSelf();
            }
        }
	}
}

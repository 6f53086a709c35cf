/*
 * Gives every SequencingInfo element in schema 46 "Interactive Music Hierarchy" work units a
 * FadeInMode attribute and a FadeOutMode attribute, both set to "Manual". Documents in other
 * directories are left unchanged but still go through the base version step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using MigrationLib.Logging;

namespace MigrationLib.MigrationStep46to47
{
	class MigrationStep46to47 : MigrationStep
	{
		internal MigrationStep46to47(Migration in_migration) : base(in_migration)
		{ }

		internal override int TargetSchemaVersion
		{
			get
			{
				return 47;
			}
		}

		internal override bool Migrate()
		{
            // Migrate sequence items
			List<WwiseDocument> documents = this.Migration.Documents;

			foreach (var currentDoc in documents)
			{
				string dir = Path.GetDirectoryName(currentDoc.FileFullPath);

                if (currentDoc.SchemaVersionAsNumber == SourceSchemaVersion)
				{
					// The test checks only that the directory path ends with this name. Any
					// directory whose path ends that way qualifies, whatever its parent.
					if (dir.EndsWith("Interactive Music Hierarchy"))
					{
						var sequencingInfos = currentDoc.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//SequencingInfo"]);
						foreach (XPathNavigator sequencingInfo in sequencingInfos)
						{
                            sequencingInfo.CreateAttribute("", "FadeInMode", "", "Manual");
                            sequencingInfo.CreateAttribute("", "FadeOutMode", "", "Manual");
						}
					}
				}
			}

            return base.Migrate();
		}
	}
}

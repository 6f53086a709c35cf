/*
 * Removes LFE settings from every document. It deletes all LFEUsage elements, and in "Events"
 * directories it also deletes Actions whose Type is ResetLFE or ChangeLFE. Unlike the other steps,
 * it does not check SourceSchemaVersion, so documents at any version are cleaned. A single
 * LFERemoved message is logged after every document has been handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using MigrationLib.Logging;

namespace MigrationLib.MigrationStep48to49
{
	class MigrationStep48to49 : MigrationStep
	{
		internal MigrationStep48to49(Migration in_migration) : base(in_migration)
		{ }

		internal override int TargetSchemaVersion
		{
			get
			{
				return 49;
			}
		}

		internal override bool Migrate()
		{
            List<WwiseDocument> documents = this.Migration.Documents;
            foreach (var currentDoc in documents)
            {
                string directory = Path.GetDirectoryName(currentDoc.FileFullPath);
                var toDelete = new List<XPathNavigator>();
                // Delete all <LFEUsage> nodes...
                var lfeUsages = currentDoc.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//LFEUsage"]);
                foreach (XPathNavigator usageNode in lfeUsages)
                {
                    toDelete.Add(usageNode.Clone());
                }

                foreach (var node in toDelete)
                {
                    node.DeleteSelf();
                }

                // ...and all ChangeLFE/ResetLFE actions.
                if (directory.EndsWith("Events"))
                {
                    var lfeActionsToDelete = new List<XPathNavigator>();
                    // The descendant steps also match Actions nested deeper under an Event's
                    // ChildrenList. Matches are collected first and deleted after the loop.
                    var lfeActions = currentDoc.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//Event//ChildrenList//Action"]);
                    foreach (XPathNavigator action in lfeActions)
                    {
                        string type = action.GetAttribute("Type", "");
                        if (type == "ResetLFE" || type == "ChangeLFE")
                            lfeActionsToDelete.Add(action.Clone());
                    }

                    foreach (var node in lfeActionsToDelete)
                    {
                        node.DeleteSelf();
                    }
                }
            }
            // This message is logged once per run, even when nothing was removed.
            Logger.Log(MessageID.Message_Migration_LFERemoved);
			return base.Migrate();
		}

	}
}

/*
 * Wraps the content of work unit documents in an explicit WorkUnit element. This applies to schema
 * 50 documents whose root element has Type "WorkUnit". Every existing child of the root's first
 * child is moved into a ChildrenList inside a new WorkUnit element. That element is named after
 * the file without its extension, carries the root's ID, and is appended to that first child.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using MigrationLib.Logging;

namespace MigrationLib.MigrationStep50to51
{
	class MigrationStep50to51 : MigrationStep
	{
		internal MigrationStep50to51(Migration in_migration) : base(in_migration)
		{ }

		internal override int TargetSchemaVersion
		{
			get
			{
				return 51;
			}
		}

		internal override bool Migrate()
		{
            List<WwiseDocument> documents = this.Migration.Documents;
            foreach (var currentDoc in documents)
            {
                if (currentDoc.SchemaVersionAsNumber == SourceSchemaVersion && currentDoc.XmlDocument.DocumentElement.GetAttribute("Type") == "WorkUnit")
                {
                    var rootNode = currentDoc.XmlDocument.DocumentElement.FirstChild;

                    // The snapshot is needed because AppendChild moves each node out of the live
                    // ChildNodes collection. Looping over that collection directly would skip
                    // nodes.
                    var oldChildren = rootNode.ChildNodes.OfType<XmlNode>().ToList();

                    var workUnitNode = currentDoc.XmlDocument.CreateElement("WorkUnit");
                    workUnitNode.SetAttribute("Name", Path.GetFileNameWithoutExtension(currentDoc.FileFullPath));
                    workUnitNode.SetAttribute("ID", currentDoc.XmlDocument.DocumentElement.GetAttribute("ID"));

                    XmlElement childrenList = currentDoc.XmlDocument.CreateElement("ChildrenList");
                    workUnitNode.AppendChild(childrenList);
                    foreach (var oldNode in oldChildren)
                    {
                        childrenList.AppendChild(oldNode);
                    }

                    // After the moves, the new WorkUnit is the only child of rootNode, and the old
                    // content sits under its ChildrenList.
                    rootNode.AppendChild(workUnitNode);
                }
            }
			return base.Migrate();
		}

	}
}

/*
 * Upgrades every loaded project document by one schema step, to version 56. Migrate first rewrites
 * each music switch container's GroupingInfo into an ArgumentList and an EntryList. When a States
 * default work unit and at least one standalone Arguments work unit exist, it then copies the
 * argument trees into a "Migrated Arguments" folder under that work unit. It does this through one
 * XmlWriter that is passed down recursive helpers, and each helper must close every element it
 * opens. Last, it deletes every document whose work unit sub directory is "Arguments", whether or
 * not its content was copied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace MigrationLib.MigrationStep55to56
{
    class MigrationStep55to56 : MigrationStep
    {
        internal MigrationStep55to56(Migration in_migration)
            : base(in_migration)
        {
        }

        /// <summary>
        /// The schema version that the documents carry once this step has run.
        /// </summary>
        internal override int TargetSchemaVersion
        {
            get
            {
                return 56;
            }
        }

        /// <summary>
        /// Returns the base class result, which is computed only after this step's own changes and
        /// deletions are done.
        /// </summary>
        internal override bool Migrate()
        {
            // The Arguments work units are told by their project folder, so any other Migration
            // type only raises the version.
            ProjectMigration projectMigration = Migration as ProjectMigration;
            if (projectMigration == null)
                return base.Migrate();

            // This is a lazy query. Each enumeration creates fresh navigators, and reading
            // d.XmlDocument loads any document that has not been loaded yet.
            IEnumerable<XPathNavigator> documentNavigators = Migration.Documents.Select(d => d.XmlDocument.CreateNavigator());

            // Migrate Containers
            // Looking for the default states work unit. This is to be differenciated to
            // any work state of the same name that could be found in the Arguments folder.
            var statesStandaloneWU = documentNavigators
                .Select(n => n.SelectSingleNode(XPathExpressionsCache.Get["/WwiseDocument/States/WorkUnit[@Name='Default Work Unit']"]))
                .Where(n => n != null)
                .FirstOrDefault();

            // A work unit with no PersistMode attribute counts as standalone. Only the first
            // matching work unit of each document is taken. The query is lazy, so Count() and the
            // later foreach each run it again against the current documents.
            var argumentsStandaloneWUs = documentNavigators
                .Select(n => n.SelectSingleNode(XPathExpressionsCache.Get["/WwiseDocument/Arguments/WorkUnit[not(@PersistMode='Nested') and not(@PersistMode='Reference')]"]))
                .Where(n => n != null);

            // Nested Arguments work units are not migrated on their own. They are only looked up
            // by Name when a Reference work unit points at them.
            var argumentsNestedWUs = documentNavigators
                .Select(n => n.SelectSingleNode(XPathExpressionsCache.Get["/WwiseDocument/Arguments/WorkUnit[@PersistMode='Nested']"]))
                .Where(n => n != null);

            // One InteractiveMusic root per document that has one. Documents without it are
            // filtered out.
            var interactiveMusicWUs = documentNavigators
                .Select(n => n.SelectSingleNode(XPathExpressionsCache.Get["/WwiseDocument/InteractiveMusic"]))
                .Where(n => n != null);

            // MSC must be done before migrating Arguments
            foreach (var interactiveMusic in interactiveMusicWUs)
            {
                MigrateMusicSwitchContainers(interactiveMusic);
            }

            // If either condition fails, no state groups are written. The Arguments documents are
            // still deleted below.
            if (statesStandaloneWU != null &&
                argumentsStandaloneWUs.Count() > 0)
            {
                MigrateArgumentsNodeToStates(argumentsStandaloneWUs, argumentsNestedWUs, statesStandaloneWU);
            }

            // Delete all Arguments work units.
            List<string> argumentsWUsToDelete = new List<string>();

            // Paths are collected first and deleted in a second loop, so the loop over
            // Migration.Documents finishes before any deletion.
            foreach (WwiseDocument doc in Migration.Documents)
            {
                string workUnitSubDir = projectMigration.GetWorkUnitSubDirFromWwiseDocument(doc);
                // The comparison is case-sensitive. For example, ...\Arguments\Default Work
                // Unit.wwu yields "Arguments", and so does any file nested deeper under that
                // folder.
                if (workUnitSubDir == "Arguments")
                {
                    argumentsWUsToDelete.Add(doc.FileFullPath);
                }
            }

            foreach (string wwiseDocumentPath in argumentsWUsToDelete)
            {
                Migration.DeleteWwiseDocument(wwiseDocumentPath);
            }

            return base.Migrate();
        }

        /// <summary>
        /// Walks each GroupingInfo in the work unit's document. It appends the new lists to the
        /// parent container and removes the old GroupingInfo elements only after all of them have
        /// been read.
        /// </summary>
        void MigrateMusicSwitchContainers(XPathNavigator interactiveMusicWU)
        {
            // The deletions are postponed so that removing nodes does not disturb the iterator
            // over groupingInfoNodes. Clones are stored because the loop navigator is moved to the
            // parent before anything is deleted.
            List<XPathNavigator> mscNodesToDelete = new List<XPathNavigator>();

            // A leading "//" makes the search start at the document root, not at
            // interactiveMusicWU.
            const string allMscGroupingInfoNodes = @"//MusicSwitchContainer/GroupingInfo";
            var groupingInfoNodes = interactiveMusicWU.Select(XPathExpressionsCache.Get[allMscGroupingInfoNodes]);

            foreach (XPathNavigator groupingInfoNode in groupingInfoNodes)
            {
                var groupRefNode = groupingInfoNode.SelectSingleNode("GroupRef");
                // A GroupingInfo without a GroupRef is skipped and is never added to the delete
                // list, so it stays in the document.
                if (groupRefNode == null)
                {
                    continue;
                }

                // Retrieve the GroupRef ID.
                Guid switchGroupID = new Guid(groupRefNode.GetAttribute("ID", ""));

                // Retrieve the name of the DefaultSwitch, if there is one.
                const string defaultSwitchRefXPath = "DefaultSwitchRef";
                // DefaultSwitchRef is optional.
                XPathNavigator defaultSwitchRefNode = groupingInfoNode.SelectSingleNode(defaultSwitchRefXPath);

                Guid defaultSetSwitchID = defaultSwitchRefNode == null
                    ? Guid.Empty
                    : new Guid(defaultSwitchRefNode.GetAttribute("ID", ""));

                // Retrieve all GroupingInfos.
                const string groupingInfoListXPath = "GroupingList/Grouping";
                // The Grouping set is selected while the navigator still sits on GroupingInfo,
                // before the MoveToParent call below.
                var groupingInfoListXPathNodes = groupingInfoNode.Select(XPathExpressionsCache.Get[groupingInfoListXPath]);

                // Add the switch to the delete list
                mscNodesToDelete.Add(groupingInfoNode.Clone());

                // Holds the ChildRef of the Grouping whose switch is the default. It starts as
                // null for every GroupingInfo.
                XPathNavigator defaultSwitchChildRef = null;

                // The navigator is moved onto the MusicSwitchContainer, so AppendChild adds the
                // new lists as siblings of GroupingInfo.
                groupingInfoNode.MoveToParent();

                if (switchGroupID != Guid.Empty)
                {
                    // Create the ArgumentList node in MusicSwitchContainers.Add it even if the current assignment is empty, as it might need to update later.
                    using (XmlWriter argumentListXmlWriter = groupingInfoNode.AppendChild())
                    {
                        // The single ArgumentRef names the switch group. Format "B" writes the ID
                        // in braces, like {0f8fad5b-d9cb-469f-a165-70867728950e}.
                        argumentListXmlWriter.WriteStartElement("ArgumentList");
                        argumentListXmlWriter.WriteStartElement("ArgumentRef");
                        argumentListXmlWriter.WriteAttributeString("Name", groupRefNode.GetAttribute("Name", ""));
                        argumentListXmlWriter.WriteAttributeString("ID", switchGroupID.ToString("B"));
                        argumentListXmlWriter.WriteEndElement();
                        argumentListXmlWriter.WriteEndElement();
                    }

                    // An EntryList is written only when at least one Grouping exists.
                    if (groupingInfoListXPathNodes.Count > 0)
                    {
                        using (XmlWriter entryListXmlWriter = groupingInfoNode.AppendChild())
                        {
                            entryListXmlWriter.WriteStartElement("EntryList");

                            foreach (XPathNavigator groupingInfoXPathNode in groupingInfoListXPathNodes)
                            {
                                // Each Grouping becomes one Entry. Its switch becomes the single
                                // path element, and its child becomes the audio node on the
                                // "Linked" platform.
                                entryListXmlWriter.WriteStartElement("Entry");

                                const string switchRefXPath = "SwitchRef";
                                XPathNavigator switchNode = groupingInfoXPathNode.SelectSingleNode(switchRefXPath);

                                // Every Grouping must have a SwitchRef with a parseable ID. A
                                // missing node or a bad ID throws and stops the migration.
                                Guid switchID = new Guid(switchNode.GetAttribute("ID", ""));
                                const string childRefXPath = "ChildRef";
                                XPathNavigator childNode = groupingInfoXPathNode.SelectSingleNode(childRefXPath);

                                // If several Groupings use the default switch, the last one wins.
                                if (switchID.Equals(defaultSetSwitchID))
                                {
                                    defaultSwitchChildRef = childNode;
                                }

                                entryListXmlWriter.WriteStartElement("Path");
                                entryListXmlWriter.WriteStartElement("PathElementRef");
                                entryListXmlWriter.WriteAttributeString("Name", switchNode.GetAttribute("Name", ""));
                                // The switch ID is copied as its raw attribute text, unlike the
                                // group ID, which is rewritten from the parsed Guid.
                                entryListXmlWriter.WriteAttributeString("ID", switchNode.GetAttribute("ID", ""));
                                entryListXmlWriter.WriteEndElement();
                                entryListXmlWriter.WriteEndElement();

                                string platform = "Linked";
                                entryListXmlWriter.WriteStartElement("AudioNodeInfo");
                                entryListXmlWriter.WriteStartElement("AudioNodeRef");
                                entryListXmlWriter.WriteAttributeString("Name", childNode.GetAttribute("Name", ""));
                                entryListXmlWriter.WriteAttributeString("ID", childNode.GetAttribute("ID", ""));
                                entryListXmlWriter.WriteAttributeString("Platform", platform);
                                entryListXmlWriter.WriteEndElement();
                                entryListXmlWriter.WriteEndElement();

                                entryListXmlWriter.WriteEndElement();
                            }

                            // An extra final Entry is added whose path element is the switch group
                            // itself. For example, group G with default switch S mapped to child C
                            // gains a last entry from path G to C.
                            if (defaultSwitchChildRef != null)
                            {
                                entryListXmlWriter.WriteStartElement("Entry");
                                entryListXmlWriter.WriteStartElement("Path");
                                entryListXmlWriter.WriteStartElement("PathElementRef");
                                entryListXmlWriter.WriteAttributeString("Name", groupRefNode.GetAttribute("Name", ""));
                                entryListXmlWriter.WriteAttributeString("ID", switchGroupID.ToString("B"));
                                entryListXmlWriter.WriteEndElement();
                                entryListXmlWriter.WriteEndElement();

                                string platform = "Linked";
                                entryListXmlWriter.WriteStartElement("AudioNodeInfo");
                                entryListXmlWriter.WriteStartElement("AudioNodeRef");
                                entryListXmlWriter.WriteAttributeString("Name", defaultSwitchChildRef.GetAttribute("Name", ""));
                                entryListXmlWriter.WriteAttributeString("ID", defaultSwitchChildRef.GetAttribute("ID", ""));
                                entryListXmlWriter.WriteAttributeString("Platform", platform);
                                entryListXmlWriter.WriteEndElement();
                                entryListXmlWriter.WriteEndElement();

                                entryListXmlWriter.WriteEndElement();
                            }

                            entryListXmlWriter.WriteEndElement();
                        }
                    }
                }
            }

            // Removes the original GroupingInfo elements, now that all the new lists have been
            // written.
            foreach (XPathNavigator groupingInfoNode in mscNodesToDelete)
            {
                groupingInfoNode.DeleteSelf();
            }
        }

        /// <summary>
        /// All output goes through one writer appended under the States work unit's ChildrenList.
        /// If that list does not exist, the writer appends it to the work unit itself.
        /// </summary>
        private void MigrateArgumentsNodeToStates(IEnumerable<XPathNavigator> argumentsStandaloneWUs, IEnumerable<XPathNavigator> argumentsNestedWUs, XPathNavigator statesWU)
        {
            XPathNavigator stateWUChildrenList = statesWU.SelectSingleNode(XPathExpressionsCache.Get["ChildrenList"]);

            bool isChildrenListCreated = false;

            // With no ChildrenList, the writer targets the work unit, and the ChildrenList element
            // is opened here and closed at the end.
            if (stateWUChildrenList == null)
            {
                isChildrenListCreated = true;
                stateWUChildrenList = statesWU;
            }

            using (XmlWriter stateWUWriter = stateWUChildrenList.AppendChild())
            {
                if (isChildrenListCreated)
                {
                    stateWUWriter.WriteStartElement("ChildrenList");
                }

                // Create a custom folder to hold migrated Arguments
                const string folderName = "Migrated Arguments";

                // A new random ID is generated on every run, so the folder ID differs each time
                // the step is applied.
                Guid folderId = Guid.NewGuid();
                stateWUWriter.WriteStartElement("Folder");
                stateWUWriter.WriteAttributeString("Name", folderName);
                stateWUWriter.WriteAttributeString("ID", "{" + folderId + "}");
                stateWUWriter.WriteStartElement("ChildrenList");

                // With several standalone work units, each one gets its own subfolder named after
                // it. With exactly one, its contents go directly into "Migrated Arguments".
                bool organizeIntoFolder = argumentsStandaloneWUs.Count() > 1;
                foreach (var argumentsStandaloneWUNode in argumentsStandaloneWUs)
                {
                    MigrateArgumentsWorkUnitToStatesFolder(argumentsStandaloneWUNode, organizeIntoFolder, stateWUWriter, stateWUChildrenList, argumentsNestedWUs);
                }

                stateWUWriter.WriteEndElement();  // ChildrenList
                stateWUWriter.WriteEndElement();  // Folder

                if (isChildrenListCreated)
                {
                    stateWUWriter.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// Writes one Arguments work unit's contents, wrapped in a Folder named after the work unit
        /// when organizeIntoFolders is true. A null work unit writes nothing. The folder gets a new
        /// random ID.
        /// </summary>
        private void MigrateArgumentsWorkUnitToStatesFolder(XPathNavigator arguments, bool organizeIntoFolders, XmlWriter writer, XPathNavigator states, IEnumerable<XPathNavigator> argumentsNestedWUs)
        {
            if (arguments != null)
            {
                if (organizeIntoFolders)
                {
                    string name = arguments.GetAttribute("Name", "");
                    Guid id = Guid.NewGuid();
                    writer.WriteStartElement("Folder");
                    writer.WriteAttributeString("Name", name);
                    writer.WriteAttributeString("ID", "{" + id + "}");
                    writer.WriteStartElement("ChildrenList");
                }

                // The caller's writer is passed on, so the contents land inside the Folder opened
                // just above.
                MigrateArgumentsNodeToStates(arguments, states, writer, argumentsNestedWUs);

                if (organizeIntoFolders)
                {
                    // Closes the ChildrenList and the Folder opened above, in that order.
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// Recursively converts the children of a ChildrenList. Argument becomes StateGroup, Folder
        /// is copied as Folder, and a Reference WorkUnit is replaced by the matching nested work
        /// unit inside a folder. Children of any other kind are skipped.
        /// </summary>
        private void MigrateArgumentsNodeToStates(XPathNavigator arguments, XPathNavigator states, XmlWriter writer, IEnumerable<XPathNavigator> argumentsNestedWUs)
        {
            var argumentNodes = arguments.Select(XPathExpressionsCache.Get["ChildrenList/*"]);

            foreach (XPathNavigator child in argumentNodes)
            {
                // Element names are compared exactly and case-sensitively.
                if (child.Name.Equals("Argument"))
                {
                    writer.WriteStartElement("StateGroup");
                    writer.WriteAttributeString("Name", child.GetAttribute("Name", ""));
                    writer.WriteAttributeString("ID", child.GetAttribute("ID", ""));

                    // Every child element becomes a State whatever its element name. Only its Name
                    // and ID are kept.
                    XPathNodeIterator stateNodes = child.Select("ChildrenList/*");

                    // An argument with no children becomes a StateGroup with no ChildrenList.
                    if (stateNodes.Count > 0)
                    {
                        writer.WriteStartElement("ChildrenList");

                        foreach (XPathNavigator state in stateNodes)
                        {
                            writer.WriteStartElement("State");
                            writer.WriteAttributeString("Name", state.GetAttribute("Name", ""));
                            writer.WriteAttributeString("ID", state.GetAttribute("ID", ""));
                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                }
                else if (child.Name.Equals("Folder"))
                {
                    writer.WriteStartElement("Folder");
                    writer.WriteAttributeString("Name", child.GetAttribute("Name", ""));
                    writer.WriteAttributeString("ID", child.GetAttribute("ID", ""));

                    if (child.Select("ChildrenList").Count > 0)
                    {
                        writer.WriteStartElement("ChildrenList");
                        MigrateArgumentsNodeToStates(child, states, writer, argumentsNestedWUs);
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                }
                else if (child.Name.Equals("WorkUnit") &&
                        child.GetAttribute("PersistMode", "").Equals("Reference"))
                {
                    string workUnitName = child.GetAttribute("Name", "");
                    // Takes the first nested work unit with exactly this Name. A reference with no
                    // match writes nothing.
                    XPathNavigator nestedArgumentWU = argumentsNestedWUs.Where(n => n.GetAttribute("Name", "").Equals(workUnitName)).FirstOrDefault();

                    if (nestedArgumentWU != null)
                    {
                        // Referenced work units are always wrapped in their own folder, whatever
                        // the caller's setting.
                        MigrateArgumentsWorkUnitToStatesFolder(nestedArgumentWU, true, writer, states, argumentsNestedWUs);
                    }
                }
            }
        }
    }
}

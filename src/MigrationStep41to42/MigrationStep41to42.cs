/*
 * Moves per-state property lists from state definitions onto the objects that reference them. This
 * step upgrades schema 41 documents to 42. The first pass over schema 41 documents in "States"
 * directories fills two shared dictionaries: state property lists keyed by State ID, and the
 * states of each state group. The second pass rewrites object documents in the four hierarchy and
 * preset directories. It gives each referencing StateInfo its own "Custom State" copies of those
 * property lists, then restructures StateInfo into StateGroupList and CustomStateList. The
 * property lists in the state documents are deleted only after every object document has been
 * processed, because those documents copy from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using MigrationLib.Logging;
using System.IO;

namespace MigrationLib.MigrationStep41to42
{
    class MigrationStep41to42 : MigrationStep
    {
        /// <summary>
        /// Maps a State ID to a clone of that State's PropertyList navigator. Each clone stays on
        /// the original node, so the DeleteSelf loop in Migrate removes the list from the state
        /// document. A later State with the same ID replaces the earlier entry.
        /// </summary>
        Dictionary<Guid, XPathNavigator> m_stateProperties = new Dictionary<Guid, XPathNavigator>();
        /// <summary>
        /// Maps a StateGroup ID to the states listed under it that have an entry in
        /// m_stateProperties. If none of a group's states has one, the group maps to an empty list,
        /// and objects referencing that group get no custom states.
        /// </summary>
        Dictionary<Guid, IEnumerable<Reference>> m_stateGroups = new Dictionary<Guid, IEnumerable<Reference>>();

        /// <summary>
        /// Holds the ID and Name of a state, which are copied into the StateRef elements that
        /// MigrateObjects writes.
        /// </summary>
        struct Reference
        {
            public Guid ID;
            public string Name;
        }
        internal MigrationStep41to42(Migration in_migration)
            : base(in_migration)
        { }

        internal override int TargetSchemaVersion
        {
            get
            {
                return 42;
            }
        }

        internal override bool Migrate()
        {
            // Only look at documents where the schema version = 41
            List<WwiseDocument> documents = this.Migration.Documents;

            foreach (var currentDoc in documents)
            {
                string dir = Path.GetDirectoryName(currentDoc.FileFullPath);

                // This loop must finish over all documents before any object document is
                // rewritten, because MigrateObjects reads both dictionaries that MigrateStates
                // fills.
                if (dir.EndsWith("States")
                    && currentDoc.SchemaVersionAsNumber == SourceSchemaVersion)
                {
                    MigrateStates(currentDoc);
                }
            }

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
                        MigrateObjects(currentDoc);
                    }
                }
            }

            // Deleting here, after the object pass, is required: MigrateObjects copies these
            // property lists with WriteNode. Removing them earlier would leave nothing to copy.
            foreach (var node in m_stateProperties.Values)
                node.DeleteSelf();

            return base.Migrate();
        }
        /// <summary>
        /// Fills m_stateProperties first and m_stateGroups second, so the group filter at the
        /// ContainsKey check can see the property lists of states in the same document.
        /// </summary>
        void MigrateStates(WwiseDocument document)
        {
            var stateNodes = document.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//State/PropertyList"]);
            foreach (XPathNavigator g in stateNodes)
            {
                // The clone keeps pointing at the PropertyList while g moves up to the State to
                // read its ID.
                var cloned = g.Clone();
                g.MoveToParent();
                // The Guid constructor throws FormatException when the ID attribute is missing or
                // not a GUID, and that ends the whole migration step.
                var id = new Guid(g.GetAttribute("ID", ""));

                m_stateProperties[id] = cloned;
            }

            var stateGroupNodes = document.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//StateGroup"]);
            foreach (XPathNavigator state in stateGroupNodes)
            {
                var id = new Guid(state.GetAttribute("ID", ""));

                state.MoveToChild("ChildrenList", "");

                List<Reference> states = new List<Reference>();

                if (state.MoveToFirstChild())
                {
                    Reference r;
                    do
                    {
                        r.ID = new Guid(state.GetAttribute("ID", ""));
                        r.Name = state.GetAttribute("Name", "");

                        // Only states with a stored property list are kept, so every Reference in
                        // m_stateGroups has a list for MigrateObjects to copy.
                        if (m_stateProperties.ContainsKey(r.ID))
                        {
                            states.Add(r);
                        }
                    } while (state.MoveToNext());
                }

                m_stateGroups[id] = states;
            }
        }
        void MigrateObjects(WwiseDocument document)
        {
            // Remove all "UseReference" queries
            {
                // The selection is copied with ToList before deleting, so the deletions do not
                // disturb the node set being enumerated.
                var allStates = document.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//StateUsage[@UsageOfReferenceState=\"UseReference\"]"]);
                foreach (XPathNavigator stateUsage in allStates.OfType<XPathNavigator>().ToList())
                {
                    stateUsage.DeleteSelf();
                }
            }

            // Migrate all state groups, and flag them as dirty
            {
                var allStateInfos = document.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//StateInfo/StateGroupRef"]);

                foreach (XPathNavigator stateInfo in allStateInfos)
                {
                    var id = new Guid(stateInfo.GetAttribute("ID", ""));

                    IEnumerable<Reference> references;
                    if (m_stateGroups.TryGetValue(id, out references))
                    {
                        // A known group with no usable states adds nothing, and its StateInfo is
                        // restructured later like any other.
                        if (references.Any())
                        {
                            // Moves from StateGroupRef to its StateInfo. If StateInfo has no
                            // StateUsageList, an empty one is created and entered, so new entries
                            // always go under a StateUsageList.
                            stateInfo.MoveToParent();
                            if (!stateInfo.MoveToChild("StateUsageList", ""))
                            {
                                stateInfo.AppendChild("<StateUsageList></StateUsageList>");
                                stateInfo.MoveToChild("StateUsageList", "");
                            }

                            foreach (Reference reference in references)
                            {
                                // A fresh clone for each reference keeps stateInfo on the
                                // StateUsageList while each query and append works from its own
                                // navigator.
                                var node = stateInfo.Clone();
                                // The "B" format wraps the GUID in braces, and ToUpper upper-cases
                                // its hex digits. This matches the stored IDs only when they are
                                // written in that same form.
                                var normalizedId = reference.ID.ToString("B").ToUpper();

                                const string query =
@"StateUsage[@UsageOfReferenceState=""Disable"" or @UsageOfReferenceState=""UseCustom""]/StateRef[@ID=""{0}""]";
                                // If an entry for this state already exists with Disable or
                                // UseCustom, it is kept and no new entry is added. Only states
                                // without such an entry get a new UseCustom StateUsage.
                                var existingStateRef = node.SelectSingleNode(XPathExpressionsCache.Get[string.Format(query, normalizedId)]);

                                if (existingStateRef == null)
                                {
                                    // Writes a StateUsage holding a StateRef to the group's state
                                    // and a State named "Custom State" with a new GUID. That State
                                    // carries a copy of the referenced state's PropertyList.
                                    using (var writer = node.AppendChild())
                                    {
                                        writer.WriteStartElement("StateUsage");
                                        writer.WriteAttributeString("UsageOfReferenceState", "UseCustom");
                                        writer.WriteStartElement("StateRef");
                                        writer.WriteAttributeString("Name", reference.Name);
                                        writer.WriteAttributeString("ID", normalizedId);
                                        writer.WriteEndElement();

                                        writer.WriteStartElement("State");
                                        writer.WriteAttributeString("Name", "Custom State");
                                        writer.WriteAttributeString("ID", Guid.NewGuid().ToString("B").ToUpper());

                                        XPathNavigator propertyList;
                                        // The TryGetValue result can go unchecked because
                                        // m_stateGroups holds only states that passed the
                                        // ContainsKey check against this dictionary.
                                        m_stateProperties.TryGetValue(reference.ID, out propertyList);
                                        var plistNavigator = propertyList.Clone();
                                        writer.WriteNode(plistNavigator, false);
                                        writer.WriteEndElement();

                                        writer.WriteEndElement();
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // The clone keeps stateInfo untouched. Two parents up from StateGroupRef,
                        // past StateInfo, is the object that owns it, and that object is passed to
                        // the log entry.
                        var parentNode = stateInfo.Clone();
                        parentNode.MoveToParent();
                        parentNode.MoveToParent();

                        Logger.Log(MessageID.Message_Migration_StateGroupNotFound, id, parentNode);
                    }
                }
            }

            // Remove old StateUsage mechanism for disabling
            {
                // This block runs after the UseCustom pass. A state that had a Disable entry was
                // therefore skipped above, and after this deletion it has no StateUsage at all.
                var allDisabled = document.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//StateUsage[@UsageOfReferenceState=\"Disable\"]"]);
                foreach (XPathNavigator stateUsage in allDisabled.OfType<XPathNavigator>().ToList())
                {
                    stateUsage.DeleteSelf();
                }
            }

            // Now that we have updated State Group references, delete properties, and migrate bool overrides and stateinfolist
            {
                // These calls must run before the CustomStateList copy below, because their
                // //State query also matches the "Custom State" elements just written. Disabled
                // properties are thus removed before the copy.
                DeleteDisabledProperties(document, "Volume");
                DeleteDisabledProperties(document, "Pitch");
                DeleteDisabledProperties(document, "LFEVolume");
                DeleteDisabledProperties(document, "Lowpass");

                // Nodes are only recorded during the loops and deleted at the end, so no navigator
                // still in use points into a removed subtree.
                var contentToRemove = new List<XPathNavigator>();

                var allStateInfos = document.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//StateInfo/StateGroupRef"]);
                foreach (XPathNavigator stateInfo in allStateInfos)
                {
                    var clonedOriginalOverride = stateInfo.Clone();

                    stateInfo.MoveToParent();
                    // The new StateGroupList/StateGroupInfo is prepended as the first child of
                    // StateInfo. It holds a copy of the StateGroupRef, and the original
                    // StateGroupRef is recorded for removal.
                    using (var writerStateGroupInfo = stateInfo.PrependChild())
                    {
                        writerStateGroupInfo.WriteStartElement("StateGroupList");
                        writerStateGroupInfo.WriteStartElement("StateGroupInfo");
                        writerStateGroupInfo.WriteNode(clonedOriginalOverride, false);
                        writerStateGroupInfo.WriteEndElement();
                        writerStateGroupInfo.WriteEndElement();
                    }

                    contentToRemove.Add(clonedOriginalOverride.Clone());

                    clonedOriginalOverride.MoveToParent(); // Revert to StateInfo

                    var clonedOriginalCustomStateList = stateInfo.Clone();
                    // Each StateUsage becomes a CustomState that holds copies of its children, the
                    // StateRef and the State. The UsageOfReferenceState attribute is not carried
                    // over.
                    using (var writerCSList = stateInfo.AppendChild())
                    {
                        if (clonedOriginalCustomStateList.MoveToChild("StateUsageList", ""))
                        {
                            writerCSList.WriteStartElement("CustomStateList");

                            if (clonedOriginalCustomStateList.MoveToFirstChild())
                            {
                                do
                                {
                                    writerCSList.WriteStartElement("CustomState");
                                    var custom = clonedOriginalCustomStateList.Clone();
                                    if (custom.MoveToFirstChild())
                                    {
                                        do
                                        {
                                            writerCSList.WriteNode(custom, false);
                                        }
                                        while (custom.MoveToNext());
                                    }
                                    writerCSList.WriteEndElement();
                                }
                                while (clonedOriginalCustomStateList.MoveToNext());

                                // After the loop the cursor is on the last StateUsage. It returns
                                // to the StateUsageList so that the list itself is recorded for
                                // removal.
                                clonedOriginalCustomStateList.MoveToParent(); // Revert to StateUsageList
                            }

                            writerCSList.WriteEndElement();

                            // When the StateUsageList is empty, MoveToFirstChild fails and the
                            // cursor never leaves the list. The list is then recorded for removal
                            // with an empty CustomStateList written in its place.
                            contentToRemove.Add(clonedOriginalCustomStateList.Clone());
                        }
                    }
                }

                var allSyncTypeValues = document.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//Property[@Name=\"StateSynchronizationType\"]/ValueList/Value"]);
                foreach (XPathNavigator syncTypeValue in allSyncTypeValues)
                {
                    // The value is read first. Two parents up is the whole
                    // StateSynchronizationType Property, which is recorded for removal. Two more
                    // parents up is the object that owns the PropertyList.
                    var syncType = syncTypeValue.Value;
                    syncTypeValue.MoveToParent();
                    syncTypeValue.MoveToParent();
                    contentToRemove.Add(syncTypeValue.Clone());

                    syncTypeValue.MoveToParent();
                    syncTypeValue.MoveToParent();
                    // The value becomes a MusicSyncType attribute on the StateGroupInfo written
                    // earlier. An object without StateInfo loses the property, and nothing
                    // replaces it.
                    if (syncTypeValue.MoveToChild("StateInfo", "") && syncTypeValue.MoveToChild("StateGroupList", "") && syncTypeValue.MoveToChild("StateGroupInfo", ""))
                    {
                        syncTypeValue.CreateAttribute("", "MusicSyncType", "", syncType);
                    }
                }

                // Removes the original StateGroupRef and StateUsageList elements and the
                // StateSynchronizationType properties, now that their content has been rewritten.
                foreach (XPathNavigator node in contentToRemove)
                {
                    node.DeleteSelf();
                }
            }
        }

        /// <summary>
        /// For every State PropertyList in which "&lt;property&gt;Meaning" has the value "0",
        /// deletes that Meaning Property and the first sibling Property named exactly
        /// &lt;property&gt;. For example, VolumeMeaning set to 0 removes both VolumeMeaning and
        /// Volume from that state. Deletion is deferred until the iteration ends.
        /// </summary>
        static void DeleteDisabledProperties(WwiseDocument document, string property)
        {
            var propertiesToDelete = new List<XPathNavigator>();
            string query = "//State/PropertyList/Property[@Name=\"" + property + "Meaning\"]/ValueList/Value";

            var states = document.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get[query]);
            foreach (XPathNavigator state in states)
            {
                if (state.Value == "0")
                {
                    // Two parents up from the Value is the Meaning Property. One more parent up is
                    // the PropertyList, whose children are then scanned for the Property to
                    // delete.
                    state.MoveToParent();
                    state.MoveToParent();
                    propertiesToDelete.Add(state.Clone());

                    state.MoveToParent();

                    if (state.MoveToFirstChild())
                    {
                        do
                        {
                            if (state.GetAttribute("Name", "") == property)
                            {
                                propertiesToDelete.Add(state.Clone());
                                break;
                            }
                        }
                        while (state.MoveToNext());
                    }
                }
            }

            foreach (var node in propertiesToDelete)
            {
                node.DeleteSelf();
            }
        }
    }
}

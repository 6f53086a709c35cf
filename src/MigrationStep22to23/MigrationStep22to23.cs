/*
 * For a project migration only, rewrites each document at version 22 whose work unit subdirectory
 * is SoundBanks. Every SoundBank element gets empty ObjectInclusionList, ObjectExclusionList and
 * GameSyncExclusionList children. Each EventInfo and DialogueEventInfo becomes an ObjectRef inside
 * ObjectInclusionList, and the old EventList and DialogueEventList are removed. Documents outside
 * SoundBanks only get the new version stamp from the base.
 */
using System.Xml;
using System.Xml.XPath;

namespace MigrationLib.MigrationStep22to23
{
    /// <summary>
    /// SoundBank files changed:
    ///  * added <ObjectInclusionList> under every <SoundBank>.
    ///  * added <ObjectExclusionList> under every <SoundBank>.
    ///  * added <GameSyncExclusionList> under every <SoundBank>.
    ///  * removed section <EventList> under every <SoundBank>. Information now under <ObjectInclusionList> as "ObjectRef".
    /// </summary>
    class MigrationStep22to23: MigrationStep
    {
        static MigrationStep22to23()
        {
        }

        public MigrationStep22to23(Migration in_migration)
            : base(in_migration)
        {
        }

        internal override int TargetSchemaVersion { get { return 23; } }

        internal override bool Migrate()
        {
            ProjectMigration projectMigration
                = this.Migration as ProjectMigration;

            if (projectMigration != null)
            {
                foreach (WwiseDocument document in projectMigration.Documents)
                {
                    if ((document.SchemaVersionAsNumber == this.SourceSchemaVersion)
                        && (projectMigration.GetWorkUnitSubDirFromWwiseDocument(document) == "SoundBanks"))
                    {
                        // Order matters: both list conversions look up ObjectInclusionList, which
                        // exists only after CreateNewElements has run. If they ran first, they
                        // would append to a null navigator.
                        this.CreateNewElements(document);
                        this.ProcessEventList(document);
                        this.ProcessDialogueEventList(document);
                    }
                }
            }

            return base.Migrate();
        }

        private void CreateNewElements(WwiseDocument in_document)
        {
            // //SoundBank matches SoundBank elements at any depth in the document, nested ones
            // included.
            XPathNodeIterator nodeIterator = in_document.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//SoundBank"]);

            foreach (XPathNavigator el in nodeIterator)
            {
                // A null value creates an empty element, appended after the SoundBank's existing
                // children.
                el.AppendChildElement("", "ObjectInclusionList", "", null);
                el.AppendChildElement("", "ObjectExclusionList", "", null);
                el.AppendChildElement("", "GameSyncExclusionList", "", null);
            }
        }

        private void ProcessEventList(WwiseDocument in_document)
        {
            XPathNodeIterator nodeIterator = in_document.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//SoundBank"]);
            foreach (XPathNavigator el in nodeIterator)
            {
                // Takes the first ObjectInclusionList child in document order. That is the newly
                // added one unless the SoundBank already had one.
                XPathNavigator objectInclusionListNode = el.SelectSingleNode(XPathExpressionsCache.Get["ObjectInclusionList"]);
                XPathNodeIterator eventInfoList = el.Select(XPathExpressionsCache.Get["EventList/EventInfo"]);

                foreach (XPathNavigator eventInfoNode in eventInfoList)
                {
                    // Uses one writer per event. Disposing it commits one ObjectRef as the list's
                    // last child, so the ObjectRefs keep the original EventInfo order.
                    using (XmlWriter oWriter = objectInclusionListNode.AppendChild())
                    {
                        oWriter.WriteStartElement("ObjectRef");
                        // GetAttribute returns an empty string for a missing attribute, so an
                        // EventInfo without Origin produces Origin="".
                        oWriter.WriteAttributeString("Name", eventInfoNode.GetAttribute("Name", ""));
                        oWriter.WriteAttributeString("ID", eventInfoNode.GetAttribute("ID", ""));
                        oWriter.WriteAttributeString("Origin", eventInfoNode.GetAttribute("Origin", ""));
                        // Every converted reference gets the same fixed Filter value.
                        oWriter.WriteAttributeString("Filter", "7");
                        oWriter.WriteEndElement();
                    }
                }

                XPathNavigator eventListNode = el.SelectSingleNode(XPathExpressionsCache.Get["EventList"]);
                if (eventListNode != null)
                {
                    // Deleted only after its EventInfo children have been copied. Only the first
                    // EventList is removed, and a SoundBank without one is left as it is.
                    eventListNode.DeleteSelf();
                }
            }
        }

        private void ProcessDialogueEventList(WwiseDocument in_document)
        {
            XPathNodeIterator nodeIterator = in_document.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//SoundBank"]);
            foreach (XPathNavigator el in nodeIterator)
            {
                XPathNavigator objectInclusionListNode = el.SelectSingleNode(XPathExpressionsCache.Get["ObjectInclusionList"]);
                XPathNodeIterator eventInfoList = el.Select(XPathExpressionsCache.Get["DialogueEventList/DialogueEventInfo"]);

                foreach (XPathNavigator eventInfoNode in eventInfoList)
                {
                    using (XmlWriter oWriter = objectInclusionListNode.AppendChild())
                    {
                        oWriter.WriteStartElement("ObjectRef");
                        oWriter.WriteAttributeString("Name", eventInfoNode.GetAttribute("Name", ""));
                        oWriter.WriteAttributeString("ID", eventInfoNode.GetAttribute("ID", ""));
                        // Origin is always set to Manual instead of being copied from the
                        // DialogueEventInfo.
                        oWriter.WriteAttributeString("Origin", "Manual");
                        oWriter.WriteAttributeString("Filter", "7");
                        oWriter.WriteEndElement();
                    }
                }

                // Follows the same removal rule as the EventList above.
                XPathNavigator eventListNode = el.SelectSingleNode(XPathExpressionsCache.Get["DialogueEventList"]);
                if (eventListNode != null)
                {
                    eventListNode.DeleteSelf();
                }
            }
        }
    }
}

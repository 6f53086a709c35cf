/*
 * For a project migration, rewrites each document at version 25 that has a
 * /WwiseDocument/AudioObjects element. Every MotionGenerator gets a MotionSource sibling that
 * carries its attributes, a copy of its PropertyList, and a PluginData element holding a copy of
 * its CurveList; the MotionGenerator is then removed. XPathNavigatorBatchDelete collects clones of
 * the nodes and deletes them only when asked, so removals happen after the selection loop ends.
 */
using System;
using System.Xml.XPath;
using System.Xml;
using System.Collections.Generic;

namespace MigrationLib.MigrationStep25to26
{
    /// <summary>
    /// Migrate p&amp;m objects
    /// </summary>
    class MigrationStep25to26: MigrationStep
    {
        static MigrationStep25to26()
        {
        }

        #region Constructor
        internal MigrationStep25to26(Migration in_migration)
            : base(in_migration)
        {
        }
        #endregion

        internal override int TargetSchemaVersion { get { return 26; } }

        internal override bool Migrate()
        {
            ProjectMigration projectMigration = this.Migration as ProjectMigration;

            if (projectMigration != null)
            {
                foreach (WwiseDocument document in this.Migration.Documents)
                {
                    if (document.SchemaVersionAsNumber == this.SourceSchemaVersion)
                    {
                        XPathNavigator projectDoc = document.XmlDocument.CreateNavigator().SelectSingleNode(XPathExpressionsCache.Get["/WwiseDocument/AudioObjects"]);
                        if (projectDoc != null)
                        {
                            XPathNavigatorBatchDelete batchDeleteOldMotionGenerator = new XPathNavigatorBatchDelete();

                            // The leading // searches the whole document, not only the part under
                            // AudioObjects. AudioObjects only decides whether the document is
                            // processed at all.
                            XPathNodeIterator motionGeneratorinfoList = projectDoc.Select(XPathExpressionsCache.Get["//MotionGenerator"]);
                            foreach (XPathNavigator motionGeneratorinfoNode in motionGeneratorinfoList)
                            {
                                // Cloned so that moving to the parent leaves the loop's navigator
                                // on the MotionGenerator, which the code below still reads.
                                XPathNavigator motionGeneratorinfoParentNode = motionGeneratorinfoNode.Clone();
                                motionGeneratorinfoParentNode.MoveToParent();                                
                                // The new MotionSource is appended as the parent's last child.
                                using (XmlWriter newMotionSourceWriter = motionGeneratorinfoParentNode.AppendChild())
                                {
                                    newMotionSourceWriter.WriteStartElement("MotionSource");                                    
                                    // Attributes are read through the underlying XmlElement, which
                                    // works because the navigator comes from an XmlDocument.
                                    foreach (XmlAttribute attribute in (motionGeneratorinfoNode.UnderlyingObject as XmlElement).Attributes)
                                    {
                                        newMotionSourceWriter.WriteAttributeString(attribute.Name, "", attribute.Value);
                                    }
                                    XPathNavigator newMotionSourcePropertyListNode = motionGeneratorinfoNode.SelectSingleNode(XPathExpressionsCache.Get["PropertyList"]);
                                    if (newMotionSourcePropertyListNode != null)
                                    {
                                        // WriteNode copies the whole subtree, but only of the
                                        // first PropertyList.
                                        newMotionSourceWriter.WriteNode(newMotionSourcePropertyListNode, false);
                                    }
                                    newMotionSourceWriter.WriteStartElement("PluginData");
                                    XPathNavigator newMotionSourceCurveListNode = motionGeneratorinfoNode.SelectSingleNode(XPathExpressionsCache.Get["CurveList"]);
                                    // The attribute is added to the old CurveList before it is
                                    // copied, so the copy written inside PluginData carries
                                    // Version="1". Without a CurveList, PluginData stays empty.
                                    if (newMotionSourceCurveListNode != null)
                                    {
                                        newMotionSourceCurveListNode.CreateAttribute("", "Version", "", "1");
                                        newMotionSourceWriter.WriteNode(newMotionSourceCurveListNode, false);
                                    }
                                    newMotionSourceWriter.WriteEndElement();  //"PluginData"
                                    newMotionSourceWriter.WriteEndElement();  //MotionSource

                                }
                                // Queued instead of deleted here, because removing the node during
                                // the loop would disturb the live node iterator.
                                batchDeleteOldMotionGenerator.Add(motionGeneratorinfoNode);
                            }
                            // Removes every queued MotionGenerator of this document at once and
                            // empties the batch.
                            batchDeleteOldMotionGenerator.Delete();
                        }
                    }
                }
            }

            return base.Migrate();
        }
    }

    /// <summary>
    /// Holds clones of navigators, so each one still points at its node after the source iterator
    /// has moved on. Delete removes them in insertion order and then clears the list, so a second
    /// call removes nothing.
    /// </summary>
    class XPathNavigatorBatchDelete
    {
        private List<XPathNavigator> m_navigators = new List<XPathNavigator>();

        internal XPathNavigatorBatchDelete()
        {
        }

        internal XPathNavigatorBatchDelete(XPathNodeIterator in_navIt)
        {
            // The iterator's Current changes as the iterator advances, so each position is cloned.
            while (in_navIt.MoveNext())
                m_navigators.Add(in_navIt.Current.Clone());
        }

        internal void Add(XPathNavigator in_navigator)
        {
            m_navigators.Add(in_navigator.Clone());
        }

        internal void Delete()
        {
            foreach (XPathNavigator nav in m_navigators)
                nav.DeleteSelf();
            m_navigators.Clear();
        }

        /// <summary>
        /// Empties the iterator into a new batch and deletes all of its nodes at once.
        /// </summary>
        internal static void Delete(XPathNodeIterator in_navIt)
        {
            XPathNavigatorBatchDelete navBatchDelete = new XPathNavigatorBatchDelete(in_navIt);
            navBatchDelete.Delete();
        }
    }
}

/*
 * Migrates a project from schema 53 to 54 by separating bus volume from voice volume. From the
 * Default Work Unit it collects the environmental Bus subtree IDs and a non-environmental set
 * holding every other Bus plus every AuxBus. If that work unit is still at 53, Volume becomes
 * BusVolume on Bus and AuxBus properties and states, then reverts to Volume inside the
 * environmental subtree. In Events documents, Set and Reset Volume actions that target the
 * non-environmental set become bus-volume actions, and global Reset Volume All actions gain a
 * bus-volume copy. Finally each ducking item gets a TargetProp.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

#endregion // Using Directives

namespace MigrationLib.MigrationStep53to54
{
    internal class MigrationStep53to54 : MigrationStep
    {
        internal MigrationStep53to54(Migration in_migration)
			: base(in_migration)
		{
		}

		internal override int TargetSchemaVersion
		{
			get { return 54; }
		}

		internal override bool Migrate()
		{
            // As in the earlier step, only a project-wide migration gets these changes.
            ProjectMigration projectMigration = Migration as ProjectMigration;
            if (projectMigration == null)
                return base.Migrate();
            WwiseDocument defaultWorkUnit = Migration.Documents.Where(d => Path.GetFileName(Path.GetDirectoryName(d.FileFullPath)) == "Master-Mixer Hierarchy" && Path.GetFileNameWithoutExtension(d.FileFullPath) == "Default Work Unit").SingleOrDefault();

            if( defaultWorkUnit != null)
            {
                XPathNavigator navEnvBus = null;
                HashSet<string> envBusses = CollectEnvBusses(defaultWorkUnit, out navEnvBus);
                // Both sets are built from Bus and AuxBus IDs only, so the Volume renames that
                // follow cannot change them.
                HashSet<string> nonEnvBusses = CollectNonEnvBusses(defaultWorkUnit, envBusses);

                // The sets above are built even when the work unit is past schema 53, so Events
                // documents still at 53 are migrated against them.
                if (defaultWorkUnit.SchemaVersionAsNumber == SourceSchemaVersion)
                {
                    // Rename these properties everywhere so we distinquish between bus volume and voice volume
                    this.RenameAllBusVolumes(defaultWorkUnit);

                    // Only environmental busses should have their volume change with actor mixers (LEGACY support)
                    if (navEnvBus != null)
                    {
                        // This must follow RenameAllBusVolumes, because it turns BusVolume back
                        // into Volume across the environmental bus and its Bus descendants. A
                        // clone keeps navEnvBus where it is.
                        this.ChangeBusVolumeForVoiceVolume(navEnvBus.Clone());
                    }
                }

                foreach (WwiseDocument wwiseDocument in Migration.Documents)
                {
                    if (wwiseDocument != defaultWorkUnit && wwiseDocument.SchemaVersionAsNumber == SourceSchemaVersion)
                    {
                        string directoryName = projectMigration.GetWorkUnitSubDirFromWwiseDocument(wwiseDocument);

                        // Only documents in the Events folder are scanned for these volume
                        // actions.
                        if (directoryName == "Events")
                        {
                            MigrateSetAndResetVolumes(wwiseDocument, nonEnvBusses);
                        }
                    }
                }

                // The same schema check guards the ducking pass, which reads envBusses to choose
                // between Volume and BusVolume.
                if (defaultWorkUnit.SchemaVersionAsNumber == SourceSchemaVersion)
                { 
                    // Migrate the in-between bus ducking target
                    MigrateDuckingTarget(defaultWorkUnit, envBusses);
                }
            }
            return base.Migrate();
        }

        /// <summary>
        /// Set Volume and Reset Volume actions are rewritten in place when they target an ID in
        /// nonEnvBusses. Reset Volume All and Reset Volume All Except actions that are not
        /// explicitly non-global keep their original and gain a bus-volume copy right after it.
        /// </summary>
        void MigrateSetAndResetVolumes(WwiseDocument currentDoc, HashSet<string> nonEnvBusses)
        {
            XPathNodeIterator actionNodes = currentDoc.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//Action"]);
            foreach (XPathNavigator actionNode in actionNodes)
            {
                XPathNavigator objNav = actionNode.Clone();
                string name = objNav.GetAttribute("Name", "");

                if (name.Equals("Reset Volume") || name.Equals("Set Volume"))
                {
                    bool isNonEnvBus = false;
                    // Only the first ObjectRef of the first Element in the ElementList is checked.
                    // Each MoveToParent sits inside the branch whose MoveToChild succeeded, so
                    // objNav ends back on the Action whatever depth was reached.
                    if (objNav.MoveToChild(WwiseDocumentLiterals.ELEMENT_ELEMENT_LIST, ""))
                    {
                        if (objNav.MoveToChild(WwiseDocumentLiterals.ELEMENT_ELEMENT, ""))
                        {
                            if (objNav.MoveToChild(WwiseDocumentLiterals.ELEMENT_OBJECT_REF, ""))
                            {
                                if (nonEnvBusses.Contains(objNav.GetAttribute(WwiseDocumentLiterals.ATTRIBUTE_ID, "")))
                                {
                                    isNonEnvBus = true;
                                }
                                objNav.MoveToParent();
                            }
                            objNav.MoveToParent();
                        }
                        objNav.MoveToParent();
                    }

                    if (isNonEnvBus)
                    {
                        // For example, Reset Volume becomes Name "Reset Bus Volume" with Type
                        // ResetBusVolume, and Set Volume becomes "Set Bus Volume" with Type
                        // ChangeBusVolume. MoveToParent after each attribute returns to the Action
                        // so the next MoveToAttribute works.
                        if (name.Equals("Reset Volume"))
                        {
                            if (objNav.MoveToAttribute(WwiseDocumentLiterals.ATTRIBUTE_NAME, ""))
                            {
                                objNav.SetValue("Reset Bus Volume");
                                objNav.MoveToParent();
                            }
                            if (objNav.MoveToAttribute(WwiseDocumentLiterals.ATTRIBUTE_TYPE, ""))
                            {
                                objNav.SetValue("ResetBusVolume");
                                objNav.MoveToParent();
                            }
                        }
                        else if (name.Equals("Set Volume"))
                        {
                            if (objNav.MoveToAttribute(WwiseDocumentLiterals.ATTRIBUTE_NAME, ""))
                            {
                                objNav.SetValue("Set Bus Volume");
                                objNav.MoveToParent();
                            }
                            if (objNav.MoveToAttribute(WwiseDocumentLiterals.ATTRIBUTE_TYPE, ""))
                            {
                                objNav.SetValue("ChangeBusVolume");
                                objNav.MoveToParent();
                            }
                        }
                    }
                }
                else
                {
                    if (name.Equals("Reset Volume All"))
                    {
                        // GetAttribute yields an empty string when Global is absent, so only an
                        // explicit "false" skips the copy.
                        if (!objNav.GetAttribute("Global", "").Equals("false"))
                        {
                            // This is plain text replacement on the serialized element: the name
                            // changes first, then every "ResetVolume" substring anywhere in the
                            // XML becomes "ResetBusVolume".
                            string newXml = objNav.OuterXml.Replace("Reset Volume All", "Reset Bus Volume All");
                            newXml = newXml.Replace("ResetVolume", "ResetBusVolume");
                            // The copy's name no longer matches any handled name, so if the
                            // //Action iteration reaches it, it is left as it is.
                            InsertCopyAfter(objNav, newXml);
                        }
                    }
                    else if (name.Equals("Reset Volume All Except"))
                    {
                        if (!objNav.GetAttribute("Global", "").Equals("false"))
                        {
                            string newXml = objNav.OuterXml.Replace("Reset Volume All Except", "Reset Bus Volume All Except");
                            newXml = newXml.Replace("ResetVolume", "ResetBusVolume");
                            InsertCopyAfter(objNav, newXml);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inserts the copy of an action after it, under a new ID and short ID of its own.
        /// </summary>
        void InsertCopyAfter(XPathNavigator in_action, string in_copyXml)
        {
            // The clone is taken before inserting because InsertAfter leaves in_action on the
            // original; moving the clone to the next element sibling lands it on the copy.
            XPathNavigator copyNav = in_action.Clone();
            in_action.InsertAfter(in_copyXml);
            copyNav.MoveToNext(XPathNodeType.Element);

            Guid newId = Guid.NewGuid();
            if (copyNav.MoveToAttribute(WwiseDocumentLiterals.ATTRIBUTE_ID, ""))
            {
                copyNav.SetValue(newId.ToString("B").ToUpper());
                // The navigator goes back to the element before ShortID is looked up, since
                // attribute moves start from an element.
                copyNav.MoveToParent();
            }
            // ShortID is computed from the same new GUID, so the copy's ID and ShortID are derived
            // together.
            if (copyNav.MoveToAttribute("ShortID", ""))
                copyNav.SetValue(ShortIDGenerator.Compute(newId).ToString());
        }

        /// <summary>
        /// Volume properties are renamed to BusVolume in four places: the direct PropertyList of
        /// Bus and of AuxBus, and the custom state property lists of both. Volume properties
        /// anywhere else keep their name.
        /// </summary>
        void RenameAllBusVolumes(WwiseDocument busDoc)
        {
            XPathNodeIterator busPropertyList = busDoc.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get[".//Bus/PropertyList/Property[@Name='Volume']"]);
            foreach (XPathNavigator property in busPropertyList)
            {
                property.MoveToAttribute("Name", "");
                property.SetValue("BusVolume");
            }

            busPropertyList = busDoc.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get[".//AuxBus/PropertyList/Property[@Name='Volume']"]);
            foreach (XPathNavigator property in busPropertyList)
            {
                property.MoveToAttribute("Name", "");
                property.SetValue("BusVolume");
            }

            XPathNodeIterator busStateList = busDoc.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get[".//AuxBus/StateInfo/CustomStateList/CustomState/State/PropertyList/Property[@Name='Volume']"]);
            foreach (XPathNavigator property in busStateList)
            {
                property.MoveToAttribute("Name", "");
                property.SetValue("BusVolume");
            }

            busStateList = busDoc.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get[".//Bus/StateInfo/CustomStateList/CustomState/State/PropertyList/Property[@Name='Volume']"]);
            foreach (XPathNavigator property in busStateList)
            {
                property.MoveToAttribute("Name", "");
                property.SetValue("BusVolume");
            }
        }

        void MigrateDuckingTarget(WwiseDocument currentDoc, HashSet<string> envBusses)
        {
            // Only DuckItem elements under a Bus's DuckingList are handled. The BusRef ID picks
            // the target: an environmental bus gets TargetProp Volume and any other gets
            // BusVolume, matching the renames above.
            XPathNodeIterator duckItemNodes = currentDoc.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//Bus/DuckingList/DuckItem"]);
            foreach (XPathNavigator duckItemNode in duckItemNodes)
            {
                duckItemNode.MoveToChild("BusRef", "");
                string ID = duckItemNode.GetAttribute(WwiseDocumentLiterals.ATTRIBUTE_ID, "");
                if (envBusses.Contains(ID))
                {
                    // The navigator goes from BusRef back to the DuckItem; when there is no
                    // DuckingParam, nothing is appended.
                    duckItemNode.MoveToParent();
                    if (duckItemNode.MoveToChild("DuckingParam", ""))
                    {
                        duckItemNode.AppendChild("<TargetProp>Volume</TargetProp>");
                    }
                }
                else
                {
                    duckItemNode.MoveToParent();
                    if (duckItemNode.MoveToChild("DuckingParam", ""))
                    {
                        duckItemNode.AppendChild("<TargetProp>BusVolume</TargetProp>");
                    }
                }
            }
        }

        /// <summary>
        /// The first IsEnvironmental property reading True wins. With none, navEnvBus stays null
        /// and the set is empty.
        /// </summary>
        HashSet<string> CollectEnvBusses(WwiseDocument busDoc, out XPathNavigator navEnvBus)
        {
            HashSet<string> envBusses = new HashSet<string>();
            navEnvBus = null;
            // Find out which Bus is Environmental
            XPathNodeIterator nodes = busDoc.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//Property[@Name='IsEnvironmental']"]);
            foreach (XPathNavigator node in nodes)
            {
                XPathNodeIterator childNodes = node.Select(XPathExpressionsCache.Get["ValueList/Value"]);
                if (childNodes.Count > 0)
                {
                    childNodes.MoveNext();
                }

                if (node.GetAttribute(WwiseDocumentLiterals.ATTRIBUTE_VALUE, "") == "True" || childNodes.Current.Value == "True")
                {
                    node.MoveToParent(); // PropertyList
                    node.MoveToParent(); // Bus
                    navEnvBus = node.Clone();
                    CollectBusses(node.Clone(), envBusses);
                    break;
                }
            }

            return envBusses;
        }

        /// <summary>
        /// A non-Bus node ends its branch without error, so AuxBus children and anything below them
        /// are not collected.
        /// </summary>
        void CollectBusses(XPathNavigator nav, HashSet<string> envBusses)
        {
            if (nav.Name != WwiseDocumentLiterals.ELEMENT_BUS)
            {
                return;
            }

            envBusses.Add(nav.GetAttribute(WwiseDocumentLiterals.ATTRIBUTE_ID, ""));
            if (nav.MoveToChild(WwiseDocumentLiterals.ELEMENT_CHILDREN_LIST, "") && nav.MoveToFirstChild())
            {
                CollectBusses(nav.Clone(), envBusses);

                while (nav.MoveToNext())
                {
                    CollectBusses(nav.Clone(), envBusses);
                }
            }
        }

        /// <summary>
        /// This set holds every Bus with an ID not in envBusses, plus every AuxBus with an ID,
        /// including those inside the environmental subtree; repeated IDs collapse in the HashSet.
        /// </summary>
        HashSet<string> CollectNonEnvBusses(WwiseDocument busDoc, HashSet<string> envBusses)
        {
            HashSet<string> nonEnvBusses = new HashSet<string>();
            XPathNodeIterator busNodes = busDoc.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//Bus[@ID]"]);
            foreach (XPathNavigator node in busNodes)
            { 
                if( !envBusses.Contains(node.GetAttribute(WwiseDocumentLiterals.ATTRIBUTE_ID, "")))
                {
                    nonEnvBusses.Add(node.GetAttribute(WwiseDocumentLiterals.ATTRIBUTE_ID, ""));
                }
            }

            // We also to need to add AuxBuses since they are also treated with SetBusVolume/ResetBusVolume actions

            busNodes = busDoc.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//AuxBus[@ID]"]);
            foreach (XPathNavigator node in busNodes)
            {
                nonEnvBusses.Add( node.GetAttribute(WwiseDocumentLiterals.ATTRIBUTE_ID, ""));
            }
            return nonEnvBusses;
        }

        /// <summary>
        /// This reverts the rename for one Bus subtree: direct PropertyList and state properties
        /// named BusVolume go back to Volume. Each ChildrenList node is then visited with a clone,
        /// and a non-Bus node ends its branch.
        /// </summary>
        void ChangeBusVolumeForVoiceVolume(XPathNavigator nav)
        { 
            if( nav.Name != WwiseDocumentLiterals.ELEMENT_BUS )
            {
                return;
            }

            XPathNodeIterator busStateList = nav.Select(XPathExpressionsCache.Get["StateInfo/CustomStateList/CustomState/State/PropertyList/Property[@Name='BusVolume']"]);
            foreach (XPathNavigator property in busStateList)
            {
                property.MoveToAttribute("Name", "");
                property.SetValue("Volume");
            }

            XPathNodeIterator busPropertyList = nav.Select(XPathExpressionsCache.Get["PropertyList/Property[@Name='BusVolume']"]);
            foreach (XPathNavigator property in busPropertyList)
            {
                property.MoveToAttribute("Name", "");
                property.SetValue("Volume");
            }

            if (nav.MoveToChild(WwiseDocumentLiterals.ELEMENT_CHILDREN_LIST, "") && nav.MoveToFirstChild())
            {
                ChangeBusVolumeForVoiceVolume(nav.Clone());

                while (nav.MoveToNext())
                {
                    ChangeBusVolumeForVoiceVolume(nav.Clone());
                }
            }
        }
    }
}

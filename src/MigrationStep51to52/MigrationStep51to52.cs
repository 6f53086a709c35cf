/*
 * Migrates a project from schema 51 to 52 by turning game-defined aux sends on the environmental
 * bus into explicit aux busses. It finds the Default Work Unit of the Master-Mixer Hierarchy,
 * picks the first Bus whose IsEnvironmental property reads True, and collects that bus's ID and
 * the IDs of every Bus below it. A new "Migrated" bus is prepended under the environmental bus,
 * with one AuxBus for each Effects ShareSet marked CanBeEnvironmental; each AuxBus references its
 * ShareSet. Actor-Mixer and Interactive Music objects whose BusRouting ID is in the collected set
 * then get OverrideGameAuxSends and UseGameAuxSends. Finally the environmental bus's own
 * EffectInfo is removed before the base step runs.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

#endregion // Using Directives

namespace MigrationLib.MigrationStep51to52
{
    internal class MigrationStep51to52 : MigrationStep
    {
        internal MigrationStep51to52(Migration in_migration)
            : base(in_migration)
        {
        }

        internal override int TargetSchemaVersion
        {
            get { return 52; }
        }

        internal override bool Migrate()
        {
            // These changes run only for a project-wide migration; any other Migration goes
            // straight to the base step and nothing is changed here.
            ProjectMigration projectMigration = Migration as ProjectMigration;
            if (projectMigration == null)
                return base.Migrate();
            // The match uses the parent folder name and the file name without extension;
            // SingleOrDefault gives null when nothing matches and throws if more than one document
            // matches.
            WwiseDocument defaultWorkUnit = Migration.Documents.Where(d => Path.GetFileName(Path.GetDirectoryName(d.FileFullPath)) == "Master-Mixer Hierarchy" && Path.GetFileNameWithoutExtension(d.FileFullPath) == "Default Work Unit").SingleOrDefault();

            // Without that work unit there is no environmental bus to start from, so every
            // document is left as it is.
            if( defaultWorkUnit != null )
            {
                XPathNavigator navEnvBus = null;
                HashSet<string> envBusses = CollectEnvBusses(defaultWorkUnit, out navEnvBus);
                // The clone is taken before CreateAuxBusses, which walks navEnvBus down into
                // ChildrenList; the clone stays on the environmental bus element so its EffectInfo
                // can be removed at the end.
                XPathNavigator effectsData = navEnvBus != null ? navEnvBus.Clone() : null;

                // Here we create a new busses and add it to the hierarchy.
                // This creates the entry point for all of our migrated
                // Game Defined Sends.
                if (navEnvBus != null)
                {
                    // Where is deferred, so the Effects documents are filtered only while
                    // CreateAuxBusses enumerates them.
                    IEnumerable<WwiseDocument> effectDocs = Migration.Documents.Where(d => projectMigration.GetWorkUnitSubDirFromWwiseDocument(d) == "Effects");

                    CreateAuxBusses(navEnvBus, effectDocs);
                }

                foreach (WwiseDocument wwiseDocument in Migration.Documents)
                {
                    // The Default Work Unit was handled above, and documents not at the source
                    // schema are skipped.
                    if( wwiseDocument != defaultWorkUnit && wwiseDocument.SchemaVersionAsNumber == SourceSchemaVersion)
                    {
                        string directoryName = projectMigration.GetWorkUnitSubDirFromWwiseDocument(wwiseDocument);

                        // Only these two hierarchies are scanned for BusRouting entries.
                        if (directoryName == "Actor-Mixer Hierarchy" || directoryName == "Interactive Music Hierarchy")
                        {
                            MigrateGameDefinedAux(wwiseDocument, envBusses);
                        }
                    }
                }

                // This runs after the routing pass. MoveToChild finds only the first EffectInfo
                // that is a direct child of the environmental bus, so the EffectInfo elements
                // written inside the new AuxBus elements deeper down are untouched.
                if (effectsData != null)
                {
                    if (effectsData.MoveToChild("EffectInfo", ""))
                    {
                        effectsData.DeleteSelf();
                    }
                }
            }

            return base.Migrate();
        }

        /// <summary>
        /// The navigator it is given is moved and ends inside the Migrated bus's ChildrenList,
        /// which is why the caller keeps its own clone.
        /// </summary>
        void CreateAuxBusses(XPathNavigator navEnvBus, IEnumerable<WwiseDocument> effectDocs)
        {
            // Make sure there is a ChildrenList to add busses
            if (!navEnvBus.MoveToChild(WwiseDocumentLiterals.ELEMENT_CHILDREN_LIST, ""))
            {
                // PropertyList is tried first, then Comment, so the new ChildrenList lands right
                // after whichever is found; a failed MoveToChild leaves the navigator on the bus,
                // so the second try still starts from there.
                if (navEnvBus.MoveToChild(WwiseDocumentLiterals.ELEMENT_PROPERTY_LIST, "") || navEnvBus.MoveToChild(WwiseDocumentLiterals.ELEMENT_COMMENT, ""))
                {
                    navEnvBus.InsertAfter("<ChildrenList></ChildrenList>");
                    // InsertAfter leaves the navigator on the sibling it was called on, so
                    // MoveToNext is needed to stand on the new ChildrenList.
                    navEnvBus.MoveToNext();
                }
                else
                {
                    // With neither sibling present, the list becomes the bus's first child.
                    navEnvBus.PrependChild("<ChildrenList></ChildrenList>");
                    navEnvBus.MoveToChild(WwiseDocumentLiterals.ELEMENT_CHILDREN_LIST, "");
                }
            }

            // Every branch above should end on ChildrenList; anything else stops the migration
            // with an exception.
            if (navEnvBus.Name != WwiseDocumentLiterals.ELEMENT_CHILDREN_LIST)
            {
                throw new Exception("Could not reach or create PropertyList");
            }

            // Create a new bus to contain our new send objects.
            using (XmlWriter writer = navEnvBus.PrependChild())
            {
                writer.WriteStartElement(WwiseDocumentLiterals.ELEMENT_BUS);
                writer.WriteAttributeString(WwiseDocumentLiterals.ATTRIBUTE_NAME, "Migrated");
                // Format "B" gives a braced, hyphenated GUID, upper-cased here.
                writer.WriteAttributeString(WwiseDocumentLiterals.ATTRIBUTE_ID, Guid.NewGuid().ToString("B").ToUpper());

                // An empty ChildrenList is written so the AuxBus elements can be appended into it
                // below.
                writer.WriteStartElement(WwiseDocumentLiterals.ELEMENT_CHILDREN_LIST);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }

            // Because the Migrated bus was prepended, it is the first Bus child, so these two
            // moves reach its new ChildrenList rather than that of an existing child bus.
            navEnvBus.MoveToChild(WwiseDocumentLiterals.ELEMENT_BUS, "");
            navEnvBus.MoveToChild(WwiseDocumentLiterals.ELEMENT_CHILDREN_LIST, "");

            foreach ( WwiseDocument effectDoc in effectDocs )
            {
                // Find out which ShareSets in the Effects folder are Environmental
                XPathNodeIterator nodes = effectDoc.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//PropertyList/Property[@Name='CanBeEnvironmental']"]);
                foreach(XPathNavigator node in nodes)
                {
                    XPathNodeIterator childNodes = node.Select(XPathExpressionsCache.Get["ValueList/Value"]);
                    if (childNodes.Count > 0)
                    {
                        childNodes.MoveNext();
                    }

                    // The flag counts when the Value attribute reads True or when the first
                    // ValueList/Value child reads True.
                    if (node.GetAttribute(WwiseDocumentLiterals.ATTRIBUTE_VALUE, "") == "True" || childNodes.Current.Value == "True")
                    {
                        // The two steps up go from the Property to the element that owns the
                        // PropertyList; its Name is reused as both the AuxBus name and the
                        // EffectRef name.
                        node.MoveToParent(); // PropertyList
                        node.MoveToParent(); // ShareSet
                        string envName = node.GetAttribute(WwiseDocumentLiterals.ATTRIBUTE_NAME, "");

                        // Create a new AuxBus in the Main project that will be the send.
                        using (XmlWriter writer = navEnvBus.AppendChild())
                        {
                            writer.WriteStartElement(WwiseDocumentLiterals.ELEMENT_AUX_BUS);
                            writer.WriteAttributeString(WwiseDocumentLiterals.ATTRIBUTE_NAME, envName);
                            writer.WriteAttributeString(WwiseDocumentLiterals.ATTRIBUTE_ID, Guid.NewGuid().ToString("B").ToUpper());

                            // Prep some space for the shareset we will assign to the bus.
                            writer.WriteStartElement(WwiseDocumentLiterals.ELEMENT_EFFECT_INFO);
                            writer.WriteStartElement(WwiseDocumentLiterals.ELEMENT_EFFECT_REF);

                            // Attach the share set.
                            writer.WriteAttributeString(WwiseDocumentLiterals.ATTRIBUTE_NAME, envName);
                            // The EffectRef copies the ShareSet's own ID, CompanyID, PluginID and
                            // PluginName so it points at the existing ShareSet, while the AuxBus
                            // itself gets a fresh GUID.
                            writer.WriteAttributeString(WwiseDocumentLiterals.ATTRIBUTE_ID, node.GetAttribute(WwiseDocumentLiterals.ATTRIBUTE_ID, ""));
                            writer.WriteAttributeString(WwiseDocumentLiterals.ATTRIBUTE_COMPANY_ID, node.GetAttribute(WwiseDocumentLiterals.ATTRIBUTE_COMPANY_ID, ""));
                            writer.WriteAttributeString(WwiseDocumentLiterals.ATTRIBUTE_PLUGIN_ID, node.GetAttribute(WwiseDocumentLiterals.ATTRIBUTE_PLUGIN_ID, ""));
                            writer.WriteAttributeString(WwiseDocumentLiterals.ATTRIBUTE_PLUGIN_NAME, node.GetAttribute(WwiseDocumentLiterals.ATTRIBUTE_PLUGIN_NAME, ""));
                            // Index 0 and Platform "Linked" are the same for every reference
                            // written here.
                            writer.WriteAttributeString(WwiseDocumentLiterals.ATTRIBUTE_INDEX, "0");
                            writer.WriteAttributeString(WwiseDocumentLiterals.ATTRIBUTE_PLATFORM, "Linked");

                            writer.WriteEndElement(); // EffectRef

                            writer.WriteEndElement(); // EffectInfo

                            writer.WriteEndElement(); // AuxBus
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An object is marked only when its BusRouting ID is one of the environmental bus IDs and
        /// DoesOverrideOutputBus returns true.
        /// </summary>
        void MigrateGameDefinedAux(WwiseDocument currentDoc, HashSet<string> envBusses)
        {
            // Find out which work units have route-able BusRoutings
            XPathNodeIterator busRoutingNodes = currentDoc.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//BusRouting"]);
            foreach (XPathNavigator busRoutingNode in busRoutingNodes)
            {
                String ID = busRoutingNode.GetAttribute(WwiseDocumentLiterals.ATTRIBUTE_ID, "");
                if (envBusses.Contains(ID))
                {
                    // Verify that each route-able BusRouting actually overrides its output bus
                    XPathNavigator objNav = busRoutingNode.Clone();
                    // The BusRouting's parent is the object that owns it; that object receives the
                    // new properties.
                    objNav.MoveToParent();

                    // A clone is passed because DoesOverrideOutputBus and HasRoutableParent move
                    // their navigator upward, and objNav must stay on the object.
                    if (this.DoesOverrideOutputBus(objNav.Clone()))
                    {
                        if (!objNav.MoveToChild(WwiseDocumentLiterals.ELEMENT_PROPERTY_LIST, ""))
                        {
                            // The placement follows the same rule as ChildrenList above: after
                            // ExcludedPlatformList, else after Comment, else as the first child.
                            if (objNav.MoveToChild(WwiseDocumentLiterals.ELEMENT_EXCLUDED_PLATFORM_LIST, "") || objNav.MoveToChild(WwiseDocumentLiterals.ELEMENT_COMMENT, ""))
                            {
                                objNav.InsertAfter("<PropertyList></PropertyList>");
                                objNav.MoveToNext();
                            }
                            else
                            {
                                objNav.PrependChild("<PropertyList></PropertyList>");
                                objNav.MoveToChild(WwiseDocumentLiterals.ELEMENT_PROPERTY_LIST, "");
                            }
                        }

                        if (objNav.Name != WwiseDocumentLiterals.ELEMENT_PROPERTY_LIST)
                        {
                            throw new Exception("Could not reach or create PropertyList");
                        }
                        // Both properties are appended at the end of the PropertyList with Value
                        // True.
                        objNav.AppendChild("<Property Name=\"OverrideGameAuxSends\" Type=\"bool\" Value=\"True\" />");
                        objNav.AppendChild("<Property Name=\"UseGameAuxSends\" Type=\"bool\" Value=\"True\" />");

                    }
                }
            }
        }

        // Ensure that the output bus is actually ignored before we mark the game-defined as overriden
        bool DoesOverrideOutputBus(XPathNavigator nav)
        {
            // The default is true, so an object with no routable ancestor gets the game-defined
            // sends whatever its OverrideOutput says.
            bool doesOverride = true;

            // Only assign the output bus if it has a parent that does something with the signal
            if (HasRoutableParent(nav.Clone()))
            {
                // Check to see if we're actually overriding the output bus
                XPathNodeIterator outputBusOverridenNodes = nav.Select(XPathExpressionsCache.Get["PropertyList/Property[@Name='OverrideOutput' and @Value='True']"]);
                // For example, an object nested in a routable parent with Property
                // Name=OverrideOutput Value=True gives Count 1 and true; without that property
                // Count is 0 and the result is false.
                doesOverride = outputBusOverridenNodes.Count > 0;
            }

            return doesOverride;
        }

        /// <summary>
        /// Each call climbs two levels, through the enclosing ChildrenList to the enclosing
        /// element. Reaching WwiseDocument gives false, and any element other than Folder or
        /// WorkUnit gives true. For Folder and WorkUnit the climb goes on recursively, so an object
        /// held only in folders and work units up to the document root gets false.
        /// </summary>
        bool HasRoutableParent(XPathNavigator nav)
        {
            nav.MoveToParent();
            nav.MoveToParent();

            if (nav.Name == "WwiseDocument")
            {
                return false;
            }
            // && binds tighter than ||, so this reads as (neither Folder nor WorkUnit) or recurse
            // higher.
            return (nav.Name != "Folder" &&
                    nav.Name != "WorkUnit" ||
                    HasRoutableParent(nav.Clone()));
        }

        /// <summary>
        /// The search stops at the first IsEnvironmental property reading True, so any later
        /// environmental bus is ignored. If none reads True, navEnvBus stays null and the returned
        /// set is empty.
        /// </summary>
        HashSet<string> CollectEnvBusses(WwiseDocument busDoc, out XPathNavigator navEnvBus )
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
                    // navEnvBus gets its own clone so that CollectBusses can walk into the
                    // children without moving it.
                    navEnvBus = node.Clone();
                    CollectBusses(node.Clone(), envBusses );
                    break;
                }
            }

            return envBusses;
        }

        /// <summary>
        /// The walk adds this Bus's ID and then recurses depth-first into every node of its
        /// ChildrenList. Each call gets a clone so that nav keeps its place for MoveToNext. Any
        /// visited node that is not a Bus throws ArgumentException.
        /// </summary>
        void CollectBusses( XPathNavigator nav, HashSet<string> envBusses )
        {
            if( nav.Name != WwiseDocumentLiterals.ELEMENT_BUS )
            {
                throw new ArgumentException("Non bus object passed to CollectBusses");
            }

            envBusses.Add(nav.GetAttribute(WwiseDocumentLiterals.ATTRIBUTE_ID, ""));
            if( nav.MoveToChild( WwiseDocumentLiterals.ELEMENT_CHILDREN_LIST, "") && nav.MoveToFirstChild())
            {
                CollectBusses(nav.Clone(), envBusses);

                while (nav.MoveToNext())
                {
                    CollectBusses(nav.Clone(), envBusses);
                }
            }
        }
	}
}

/*
 * Removes Effect elements for the two deprecated reverb plug-ins, and Folder elements with four
 * reverb-related names. It does this in each document at the source schema version and in any
 * document whose path contains "Factory Effects", whatever its version. DeleteNodes removes each
 * matched node, then removes the parent too if the parent is left without children, so an emptied
 * folder disappears along with its last effect.
 */
using System;
using System.Xml.XPath;

namespace MigrationLib.MigrationStep39to40
{
	/// <summary> 
	/// <para>
	/// <strong>Purpose:</strong> Remove deprecated Wwise Reverbs when they are used anywhere in a project
    /// Also removes them from the Factory effects (as well as the associated folders)
	/// </para>
	/// </summary>
	class MigrationStep39to40 : MigrationStep
	{
		internal MigrationStep39to40( Migration in_migration )
			: base( in_migration )
		{}

		internal override Int32 TargetSchemaVersion
		{
			get { return 40; }
		}

		internal override bool Migrate()
        {
            foreach (WwiseDocument doc in this.Migration.Documents)
            {
                // A document is skipped only when it is both at another version and outside
                // Factory Effects.
                if (doc.SchemaVersionAsNumber != this.SourceSchemaVersion && !doc.FileFullPath.Contains("Factory Effects"))
                    continue;

                // Remove effects
                DeleteNodes(doc.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//Effect[@PluginName=\"Wwise Reverb (Deprecated)\"]"]));
                DeleteNodes(doc.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//Effect[@PluginName=\"Wwise Reverb Lite (Deprecated)\"]"]));

                // Remove folders
                DeleteNodes(doc.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//Folder[@Name=\"Wwise Reverb\"]"]));
                DeleteNodes(doc.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//Folder[@Name=\"Wwise Reverb Lite\"]"]));
                DeleteNodes(doc.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//Folder[@Name=\"Wwise Reverb (Deprecated)\"]"]));
                DeleteNodes(doc.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//Folder[@Name=\"Wwise Reverb Lite (Deprecated)\"]"]));
            }

            return base.Migrate();
        }

        private void DeleteNodes(XPathNodeIterator in_itNodes)
        {
            if ( in_itNodes.Count > 0 )
            {
                // All matches are copied into an array first, so no deletion happens while the
                // iterator is still walking the document.
                XPathNavigator[] nodesToDelete = new XPathNavigator[in_itNodes.Count];
                int i = 0;
                foreach ( XPathNavigator nodeToDelete in in_itNodes )
                {
                    nodesToDelete[i++] = nodeToDelete;
                }

                foreach ( XPathNavigator nav in nodesToDelete )
                {
                    // The clone keeps a handle on the parent, which is checked for emptiness after
                    // the node is gone.
                    XPathNavigator parentNav = nav.Clone();          
                    parentNav.MoveToParent(); 

                    // Delete current node
                    nav.DeleteSelf();   
                    // Delete current node's parent if empty (folders for instance)
                    if (!parentNav.HasChildren)
                    {
                        // Only one level is pruned. Example: deleting the only Effect in Folder
                        // "Wwise Reverb" removes that folder, but the folder's own parent is not
                        // checked.
                        parentNav.DeleteSelf();
                    }
                }
            }
        }
	}
}

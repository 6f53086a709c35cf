/*
 * Migrates documents from schema 52 to 53. In each document still at 52, every Platform element
 * text or Platform attribute equal to NGP is rewritten to VitaSW. SoundBankPaths and
 * ExternalSourcesOutputPath values for that platform are then moved from the NGP folder to the
 * Vita folder.
 */
#region Using Directives

using System.Linq;
using System.Xml;
using System.Xml.XPath;

#endregion // Using Directives

namespace MigrationLib.MigrationStep52to53
{
    internal class MigrationStep52to53 : MigrationStep
    {
        internal MigrationStep52to53( Migration in_migration)
			: base(in_migration)
		{
		}

		internal override int TargetSchemaVersion
		{
			get { return 53; }
		}

		internal override bool Migrate()
		{
			foreach ( WwiseDocument doc in Migration.Documents)
			{
				if ( doc.SchemaVersionAsNumber == SourceSchemaVersion )
				{
					XPathNodeIterator targetTags = doc.XmlDocument.CreateNavigator().Select( XPathExpressionsCache.Get["//Platform[. = 'NGP'] | //@Platform[. = 'NGP']"]);
					foreach( XPathNavigator node in targetTags )
					{
						node.SetValue( "VitaSW" );
					}

					// This query must follow the rename, since it matches only @Platform='VitaSW';
					// only the exact default path is changed, and any other path is kept.
					targetTags = doc.XmlDocument.CreateNavigator().Select( XPathExpressionsCache.Get["//Property[@Name='SoundBankPaths']/ValueList/Value[@Platform='VitaSW']"]);
					foreach( XPathNavigator node in targetTags )
					{
						if ( node.Value == "GeneratedSoundBanks\\NGP\\" )
						{
							node.SetValue( "GeneratedSoundBanks\\Vita\\" );
						}
					}

					targetTags = doc.XmlDocument.CreateNavigator().Select( XPathExpressionsCache.Get["//Property[@Name='ExternalSourcesOutputPath']/ValueList/Value[@Platform='VitaSW']"] );
					foreach( XPathNavigator node in targetTags )
					{
						if ( node.Value == "GeneratedSoundBanks\\NGP\\" )
						{
							node.SetValue( "GeneratedSoundBanks\\Vita\\" );
						}
					}
				}
			}
			return base.Migrate();
		}
    }
}

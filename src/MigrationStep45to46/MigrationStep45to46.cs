/*
 * Renames two platform identifiers in every schema 45 document: AK_NP1 becomes NGP and AK_NP2
 * becomes 3DS. The query covers both Platform elements and Platform attributes, anywhere in the
 * document.
 */
using System.Xml;
using System.Xml.XPath;
using MigrationLib.Logging;

namespace MigrationLib.MigrationStep45to46
{
	class MigrationStep45to46 : MigrationStep
	{
		internal MigrationStep45to46(Migration in_migration) : base(in_migration)
		{ }

		internal override int TargetSchemaVersion
		{
			get
			{
				return 46;
			}
		}

		internal override bool Migrate()
		{
            foreach (WwiseDocument doc in this.Migration.Documents)
            {
                if (doc.SchemaVersionAsNumber == SourceSchemaVersion)
                {
                    var platformQueries = doc.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//Platform[. = 'AK_NP1'] | //Platform[. = 'AK_NP2'] | //@Platform[. = 'AK_NP1'] | //@Platform[. = 'AK_NP2']"]);

                    foreach (XPathNavigator platformNode in platformQueries)
                    {
                        // The query matches only AK_NP1 and AK_NP2, so every node that reaches the
                        // else branch holds AK_NP2.
                        if (platformNode.Value == "AK_NP1")
                        {
                            platformNode.SetValue("NGP");
                        }
                        else
                        {
                            platformNode.SetValue("3DS");
                        }
                    }
                }
            }

			return base.Migrate();
		}
	}
}

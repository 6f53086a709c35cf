/*
 * In schema 49 documents, renames the platform WiiU to WiiUSW in Platform elements and Platform
 * attributes. It then sets PluginID 5 to 2 on conversion plugins for WiiUSW. The second query runs
 * after the renaming, so it also finds entries that were WiiU a moment earlier.
 */
using System.Xml;
using System.Xml.XPath;
using MigrationLib.Logging;

namespace MigrationLib.MigrationStep49to50
{
	class MigrationStep49to50 : MigrationStep
	{
		internal MigrationStep49to50(Migration in_migration) : base(in_migration)
		{ }

		internal override int TargetSchemaVersion
		{
			get
			{
				return 50;
			}
		}

		internal override bool Migrate()
		{
            foreach (WwiseDocument doc in this.Migration.Documents)
            {
                if (doc.SchemaVersionAsNumber == SourceSchemaVersion)
                {
                    // The match is exact, so values that are already WiiUSW are not selected.
                    var platformQueries = doc.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//Platform[. = 'WiiU'] | //@Platform[. = 'WiiU']"]);

                    //===  Update Platform strings ===
                    foreach ( XPathNavigator platformNode in platformQueries )
                    {
                        platformNode.SetValue("WiiUSW");
                    }
                    //===  Update conversion plugins ===
                    platformQueries = doc.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//ConversionPluginInfo[@Platform='WiiUSW']/ConversionPlugin[@PluginID='5']"]);

                    foreach ( XPathNavigator conversionNode in platformQueries )
                    {
                        // There should only be one attribute matching each selected node, so we move to it
                        conversionNode.MoveToAttribute("PluginID", "");
                        // The query's predicate already requires PluginID to be '5', so each node
                        // selected passes this test.
                        if ( conversionNode.Value == "5" )
                        {
                            conversionNode.SetValue("2");
                        }
                    }
                }
            }

			return base.Migrate();
		}

	}
}

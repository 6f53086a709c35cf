/*
 * Makes project-level and Sound-level changes for the move from schema 42 to 43. The project's
 * Project element gets an IsPlatformDisplayed property set to False for AK_NP2, but only while the
 * project document is still at schema 42. Then every schema 42 work unit in "Actor-Mixer
 * Hierarchy" or "Presets" has its Sound LanguageExclusion properties reduced by
 * RemoveUselessLanguageExclusion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using MigrationLib.Logging;

namespace MigrationLib.MigrationStep42to43
{
	class MigrationStep42to43 : MigrationStep
	{
		internal MigrationStep42to43(Migration in_migration) : base(in_migration)
		{ }

		internal override int TargetSchemaVersion
		{
			get
			{
				return 43;
			}
		}

		internal override bool Migrate()
		{
            // Migrate the project
			ProjectMigration projectMigration = this.Migration as ProjectMigration;
 
            // Any other Migration type makes projectMigration null, and the step then only raises
            // the version.
            if (projectMigration == null)
                return base.Migrate();
            WwiseDocument projectDocument = projectMigration.GetDocument(projectMigration.ProjectFileFullPath);
            if (projectDocument.SchemaVersionAsNumber == SourceSchemaVersion)
            {
                var navProject = projectDocument.XmlDocument.CreateNavigator().SelectSingleNode(XPathExpressionsCache.Get["//ProjectInfo/Project"]);
                // The helper returns a PropertyList navigator under the Project element, and the
                // new bool property is added there with its value scoped to AK_NP2.
                var navPropertyList = WwiseDocumentHelpers.GetPropertyListNavigator(navProject);
                WwiseDocumentHelpers.AddProperty(navPropertyList, "IsPlatformDisplayed", "bool", "False", "AK_NP2");
            }

            // Then the Actor-Mixer Hierarchy and Presets work units
            List<WwiseDocument> documents = this.Migration.Documents;
            foreach (var currentDoc in documents)
            {
                if (currentDoc.SchemaVersionAsNumber == SourceSchemaVersion)
                {
                    string dir = Path.GetDirectoryName(currentDoc.FileFullPath);
                    if (dir.EndsWith("Actor-Mixer Hierarchy") || dir.EndsWith("Presets"))
                    {
                        RemoveUselessLanguageExclusion(currentDoc);
                    }
                }
            }

			return base.Migrate();
		}

        /// <summary>
        /// For each Sound LanguageExclusion property, values equal to "0" are treated as defaults.
        /// If any other value is present, only the "0" values are deleted. Otherwise the whole
        /// property is deleted. For example, values {0, 1} keep only 1; values {0, 0} remove the
        /// property; an empty ValueList also removes it.
        /// </summary>
        private void RemoveUselessLanguageExclusion(WwiseDocument doc)
        {
            var soundLanguageExclusions = doc.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//Sound/PropertyList/Property[@Name=\"LanguageExclusion\"]"]);
            foreach (XPathNavigator soundLanguageExclusion in soundLanguageExclusions)
            {
                var valuesNav = soundLanguageExclusion.Select(XPathExpression.Compile("ValueList/Value"));
                bool isNonDefaultPlatformFound = false;
                List<XPathNavigator> defaultPlatform = new List<XPathNavigator>();
                foreach (XPathNavigator node in valuesNav)
                {
                    if (node.Value == "0")
                    {
                        defaultPlatform.Add(node);
                    }
                    else
                    {
                        isNonDefaultPlatformFound = true;
                    }
                }
                if (isNonDefaultPlatformFound)
                {
                    foreach (var node in defaultPlatform)
                    {
                        node.DeleteSelf();
                    }
                }
                else
                {
                    soundLanguageExclusion.DeleteSelf();
                }
            }
        }
	}
}

/*
 * Adds an IsPlatformDisplayed=False property for the AK_NP1 and iOS platforms to the Project
 * element's property list in the project file. Only project migrations are affected, and only when
 * the project document is still at the source schema version; otherwise control goes straight to
 * the base step.
 */
using System;
using System.Xml.XPath;

namespace MigrationLib.MigrationStep40to41
{
	/// <summary> 
	/// <para>
	/// <strong>Purpose:</strong> Add platform display state to project settings
	/// </para>
	/// </summary>
	class MigrationStep40to41 : MigrationStep
	{
		internal MigrationStep40to41( Migration in_migration )
			: base( in_migration )
		{}

		internal override Int32 TargetSchemaVersion
		{
			get { return 41; }
		}

		internal override bool Migrate()
        {
            ProjectMigration projectMigration = (this.Migration as ProjectMigration);
            if (projectMigration == null)
                return base.Migrate();

            WwiseDocument projectDoc = projectMigration.GetDocument( projectMigration.ProjectFileFullPath );

	        if ( projectDoc.SchemaVersionAsNumber != this.SourceSchemaVersion )
		        return base.Migrate();

	        XPathNavigator rootNavigator = projectDoc.XmlDocument.CreateNavigator();

            XPathNavigator projectNav = rootNavigator.SelectSingleNode( XPathExpressionsCache.Get["//ProjectInfo/Project"] );

	        // Both new properties are written through this property-list navigator; platforms
	        // other than AK_NP1 and iOS get no IsPlatformDisplayed value from this step.
	        XPathNavigator projectPropertyListNav = WwiseDocumentHelpers.GetPropertyListNavigator( projectNav );

            // Add IsPlatformDisplayed for AK_NP1 and iOS
            WwiseDocumentHelpers.AddProperty(projectPropertyListNav, "IsPlatformDisplayed", "bool", "False", "AK_NP1" );
            WwiseDocumentHelpers.AddProperty(projectPropertyListNav, "IsPlatformDisplayed", "bool", "False", "iOS" );

            return base.Migrate();
        }
	}
}

/*
 * Deletes the DefaultOutputBus and DefaultMotionBus elements under the project file's Project
 * node, then returns the base step's result. It acts only when the migration is a
 * ProjectMigration, and it fetches the project document by its full path; other migrations go
 * straight to the base step. Each element is removed only if it is present, so a project without
 * these elements is left unchanged.
 */
using System;
using System.Xml.XPath;

namespace MigrationLib.MigrationStep28to29
{
	/// <summary> 
	/// <para>
	/// <strong>Purpose:</strong> Removes the project's default buses.
	/// </para>
	/// </summary>
	class MigrationStep28to29 : MigrationStep
	{
		internal MigrationStep28to29( Migration in_migration )
			: base( in_migration )
		{ }

		internal override Int32 TargetSchemaVersion
		{
			get { return 29; }
		}

		internal override bool Migrate()
		{
			ProjectMigration projectMigration = ( this.Migration as ProjectMigration );
			if ( projectMigration == null )
				return base.Migrate();
			WwiseDocument projectDoc = projectMigration.GetDocument( projectMigration.ProjectFileFullPath );

			// Remove legacy output buses.
			XPathNavigator legacyOutputBusNav = projectDoc.XmlDocument.CreateNavigator().SelectSingleNode( XPathExpressionsCache.Get["/WwiseDocument/ProjectInfo/Project/DefaultOutputBus"] );
			// SelectSingleNode returns null when the element is absent, and this check keeps
			// DeleteSelf from being called in that case.
			if ( null != legacyOutputBusNav )
			{
				legacyOutputBusNav.DeleteSelf();
			}

			// Remove legacy motion buses.
			XPathNavigator legacyMotionBusNav = projectDoc.XmlDocument.CreateNavigator().SelectSingleNode( XPathExpressionsCache.Get["/WwiseDocument/ProjectInfo/Project/DefaultMotionBus"] );
			if ( null != legacyMotionBusNav )
			{
				legacyMotionBusNav.DeleteSelf();
			}

			return base.Migrate();
		}
	}
}

/*
 * For a project migration only, appends an empty FeedbackDeviceList to the project document's
 * ProjectInfo/Project element while that document is at version 20, then lets the base bump the
 * versions. Any other migration only gets the version bump.
 */
using System.Xml.XPath;
using System.Diagnostics;
using MigrationLib;

namespace MigrationLib.MigrationStep20to21
{
    /// <summary>
    /// I added a "FeedbackDeviceList" section in the project file under "//ProjectInfo/Project" (schema 21).
    /// </summary>
    class MigrationStep20to21: MigrationStep
    {
        static MigrationStep20to21()
        {
        }

        #region Constructor
        internal MigrationStep20to21(Migration in_migration)
            : base(in_migration)
        {
        }
        #endregion

        internal override int TargetSchemaVersion { get { return 21; } }

        internal override bool Migrate()
        {
            ProjectMigration projectMigration
                = this.Migration as ProjectMigration;

            if (projectMigration != null)
                this.Process();

            return base.Migrate();
        }

        private void Process()
        {
            ProjectMigration projectMigration
                = this.Migration as ProjectMigration;

            // Loads the project file into the shared cache if no earlier call has already loaded
            // it.
            WwiseDocument projectDocument = projectMigration.GetDocument(projectMigration.ProjectFileFullPath);

            // The version check keeps a project already at 21 or later from getting a second list.
            // The Project element must exist, because a missing one leaves the navigator null.
            if (projectDocument.SchemaVersionAsNumber == this.SourceSchemaVersion)
            {
                XPathNavigator projectNavigator = projectDocument.XmlDocument.CreateNavigator().SelectSingleNode(XPathExpressionsCache.Get["//ProjectInfo/Project"]);

                projectNavigator.AppendChild("<FeedbackDeviceList />");
            }
        }


    }
}

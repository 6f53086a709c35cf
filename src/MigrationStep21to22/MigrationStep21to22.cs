/*
 * For a project migration only, gives every document at version 21 except the project file a fresh
 * GUID as an ID attribute on its root element, then lets the base bump the versions.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using MigrationLib;

namespace MigrationLib.MigrationStep21to22
{
    /// <summary>
    /// Adds a unique ID for each Wwise document
    /// </summary>
    class MigrationStep21to22: MigrationStep
    {
        static MigrationStep21to22()
        {
        }

        #region Constructor
        internal MigrationStep21to22(Migration in_migration)
            : base(in_migration)
        {
        }
        #endregion

        internal override int TargetSchemaVersion { get { return 22; } }

        internal override bool Migrate()
        {
            ProjectMigration projectMigration
                = this.Migration as ProjectMigration;

            if (projectMigration != null)
                this.ProcessWwiseDocumentIDs();

            return base.Migrate();
        }

        private void ProcessWwiseDocumentIDs()
        {
            // Never null here, because Migrate calls this method only for a project migration.
            ProjectMigration projectMigration = this.Migration as ProjectMigration;
            WwiseDocument projectDocument = projectMigration.GetDocument(projectMigration.ProjectFileFullPath);

            foreach (WwiseDocument document in this.Migration.Documents)
            {
                // The documents are compared by reference. This works because GetDocument returns
                // the same cached instance that Documents lists.
                if (document.SchemaVersionAsNumber == this.SourceSchemaVersion && document != projectDocument)
                {
                    XmlNode documentNode = document.XmlDocument.SelectSingleNode("/WwiseDocument");
                    XmlAttribute idAttribute = document.XmlDocument.CreateAttribute("ID");
                    // Braced, upper-case GUID text, created new for each document.
                    idAttribute.Value = Guid.NewGuid().ToString("B").ToUpper();

                    // Inserted directly after the root element's first attribute.
                    documentNode.Attributes.InsertAfter(idAttribute, documentNode.Attributes[0]);
                }
            }
        }
    }
}

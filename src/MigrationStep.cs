/*
 * Base for one schema upgrade. A step names its target version, its source version is one less,
 * and the base Migrate stamps each cached document at the source version with the target,
 * validates it if enabled, logs completion and returns true. Subclasses change content first and
 * call the base last, because the new version number is what makes the next step pick the document
 * up.
 */
using System;
using MigrationLib.Logging;

namespace MigrationLib
{
    abstract class MigrationStep
    {
        #region Constructor
        internal MigrationStep(Migration in_migration)
        {
            m_migration = in_migration;
        }
        #endregion

        internal int SourceSchemaVersion { get { return TargetSchemaVersion - 1; } }

        abstract internal int TargetSchemaVersion { get; }

        internal virtual bool Migrate()
        {
            foreach (WwiseDocument document in this.Migration.Documents)
            {
                if (document.SchemaVersionAsNumber == this.SourceSchemaVersion)
                {
                    document.XmlDocument.CreateNavigator().SelectSingleNode(XPathExpressionsCache.Get["WwiseDocument/@SchemaVersion"]).SetValue(Convert.ToString(this.TargetSchemaVersion));
                    if (this.ValidateEachDocument)
                        document.Validate();
                }
            }

            // Logged even when no document was at the source version.
            Logger.Log(MessageID.Message_Migration_StepCompleted, Convert.ToString(this.TargetSchemaVersion));

            return true;
        }

        /// <summary>
        /// Gets or sets a value that indicates whether or not multiple validation checkpoints should be enabled in the step. This will slow down the migration.
        /// </summary>
        internal bool ValidateEachDocument { get { return m_bValidateEachDocument; } set { m_bValidateEachDocument = value; } }

        #region protected
        protected Migration Migration { get { return m_migration; } }
        private Migration m_migration;
        private bool m_bValidateEachDocument = false;
        #endregion
    }
}

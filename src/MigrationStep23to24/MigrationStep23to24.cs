/*
 * Moves the schema from 23 to 24 with no content change: Migrate only calls the base, which stamps
 * documents at 23 as 24, validates them if enabled and logs.
 */
using System.Xml.XPath;

namespace MigrationLib.MigrationStep23to24
{
    class MigrationStep23to24 : MigrationStep
    {
        static MigrationStep23to24()
        {
        }

        #region Constructor
        internal MigrationStep23to24(Migration in_migration)
            : base(in_migration)
        {
        }
        #endregion

        internal override int TargetSchemaVersion { get { return 24; } }

        internal override bool Migrate()
        {
            return base.Migrate();
        }
    }
}

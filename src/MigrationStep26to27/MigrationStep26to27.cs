/*
 * Defines the 26→27 step without overriding Migrate, so only the base runs: documents at 26 are
 * stamped 27, validated if enabled, and completion is logged.
 */
using System.Xml.XPath;
using MigrationLib;

namespace MigrationLib.MigrationStep26to27
{
    class MigrationStep26to27: MigrationStep
    {
        static MigrationStep26to27()
        {
        }

        #region Constructor
        internal MigrationStep26to27(Migration in_migration)
            : base(in_migration)
        {
        }
        #endregion

        internal override int TargetSchemaVersion { get { return 27; } }
    }
}

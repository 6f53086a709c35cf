/*
 * Moves documents from schema 54 to 55 without changing any content; Migrate only defers to the
 * base step.
 */
using System.Xml.XPath;

namespace MigrationLib.MigrationStep54to55
{
    internal class MigrationStep54to55 : MigrationStep
    {
        internal MigrationStep54to55( Migration in_migration )
            : base( in_migration )
        {
        }

        internal override int TargetSchemaVersion
        {
            get { return 55; }
        }

        internal override bool Migrate()
        {
            return base.Migrate();
        }
    }
}

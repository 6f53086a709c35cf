using System.Xml.XPath;
using MigrationLib.Logging;

namespace MigrationLib.MigrationStep44to45
{
	class MigrationStep44to45 : MigrationStep
	{
		internal MigrationStep44to45(Migration in_migration) : base(in_migration)
		{ }

		internal override int TargetSchemaVersion
		{
			get
			{
				return 45;
			}
		}

		/// <summary>
		/// Changes no content. Only the base step bumps the schema version.
		/// </summary>
		internal override bool Migrate()
		{
            // This is a dummy step: only the schema version changes.
			return base.Migrate();
		}

	}
}

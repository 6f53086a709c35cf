/*
 * Declares the step that targets schema version 36; its Migrate makes no XML edits and returns the
 * base step's result.
 */
using System;

namespace MigrationLib.MigrationStep35to36
{
	class MigrationStep35to36 : MigrationStep
	{
		internal MigrationStep35to36( Migration in_migration )
			: base( in_migration )
		{}

		internal override Int32 TargetSchemaVersion
		{
			get { return 36; }
		}

		internal override bool Migrate()
		{
			return base.Migrate();
		}
	}
}

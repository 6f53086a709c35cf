/*
 * Declares the step that targets schema version 37, with no XML changes; its Migrate simply
 * returns whatever the base step returns.
 */
using System;
using System.Xml.XPath;

namespace MigrationLib.MigrationStep36to37
{
	class MigrationStep36to37 : MigrationStep
	{
		internal MigrationStep36to37( Migration in_migration )
			: base( in_migration )
		{}

		internal override Int32 TargetSchemaVersion
		{
			get { return 37; }
		}

		internal override bool Migrate()
		{
			return base.Migrate();
		}
	}
}

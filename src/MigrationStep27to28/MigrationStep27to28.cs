/*
 * Declares the step that targets schema version 28; it adds no XML edits of its own and relies on
 * the base migration behavior.
 */
using System;
using System.Xml.XPath;

namespace MigrationLib.MigrationStep27to28
{
	class MigrationStep27to28 : MigrationStep
	{
		internal MigrationStep27to28( Migration in_migration )
			: base( in_migration )
		{ }

		internal override Int32 TargetSchemaVersion
		{
			get { return 28; }
		}
	}
}

/*
 * Declares the step that targets schema version 33; its Migrate makes no XML edits and only
 * returns the base step's result. It also holds a static list of fourteen work-unit subdirectory
 * names, which the static constructor builds once before any instance exists.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;

namespace MigrationLib.MigrationStep32to33
{
	class MigrationStep32to33 : MigrationStep
	{
		static readonly List<String> s_workUnitSubDirs;

		static MigrationStep32to33()
		{
			// Add WorkUnits subdirectories.
			s_workUnitSubDirs = new List<String>();
			s_workUnitSubDirs.Add( @"Actor-Mixer Hierarchy" );
			s_workUnitSubDirs.Add( @"Attenuations" );
			s_workUnitSubDirs.Add( @"Effects" );
			s_workUnitSubDirs.Add( @"Events" );
			s_workUnitSubDirs.Add( @"Game Parameters" );
			s_workUnitSubDirs.Add( @"Interactive Music Hierarchy" );
			s_workUnitSubDirs.Add( @"Master-Mixer Hierarchy" );
			s_workUnitSubDirs.Add( @"Presets" );
			s_workUnitSubDirs.Add( @"Queries" );
			s_workUnitSubDirs.Add( @"SoundBanks" );
			s_workUnitSubDirs.Add( @"Soundcaster Sessions" );
			s_workUnitSubDirs.Add( @"States" );
			s_workUnitSubDirs.Add( @"Switches" );
			s_workUnitSubDirs.Add( @"Triggers" );
		}

		internal MigrationStep32to33( Migration in_migration )
			: base( in_migration )
		{}

		internal override Int32 TargetSchemaVersion
		{
			get { return 33; }
		}

		/// <summary>
		/// No document is touched here; the result is whatever the base step returns.
		/// </summary>
		internal override bool Migrate()
		{
			return base.Migrate();
		}
	}
}

/*
 * Adds pre- and post-generation custom command properties to the Project element's property list,
 * for four fixed platforms and for the Linked value. The post-generation description and command
 * line depend on the existing SoundBankPostGenerateStep value, which GetCurrentPostGenStep
 * returns. A value other than "0" or "1" gets only an empty description per platform. A value of
 * "0" or "1" gets a matching description and command line. Changes are made only for project
 * migrations whose project document is still at the source schema version; every other case goes
 * straight to the base step.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;

namespace MigrationLib.MigrationStep29to30
{
	/// <summary> 
	/// <para>
	/// <strong>Purpose:</strong> Add new generation hook parameters.
	/// </para>
	/// </summary>
	class MigrationStep29to30 : MigrationStep
	{
		/// <summary>
		/// Platform names that each receive per-platform description and command-line properties;
		/// the static constructor fills the list once, before any instance uses it.
		/// </summary>
		static readonly List<String> s_platforms;

		static MigrationStep29to30()
		{
			s_platforms = new List<String>();
			s_platforms.Add( "Windows" );
			s_platforms.Add( "Xbox360" );
			s_platforms.Add( "PS3" );
			s_platforms.Add( "Wii" );
		}

		internal MigrationStep29to30( Migration in_migration )
			: base( in_migration )
		{ }

		internal override Int32 TargetSchemaVersion
		{
			get { return 30; }
		}

		internal override bool Migrate()
		{
			ProjectMigration projectMigration = ( this.Migration as ProjectMigration );
			if ( projectMigration == null )
				return base.Migrate();
			WwiseDocument projectDoc = projectMigration.GetDocument( projectMigration.ProjectFileFullPath );

			// Documents already past this step's source version are left untouched and handed
			// straight to the base step.
			if ( projectDoc.SchemaVersionAsNumber != this.SourceSchemaVersion )
				return base.Migrate();

			XPathNavigator rootNavigator = projectDoc.XmlDocument.CreateNavigator();

			XPathNavigator projectNav = rootNavigator.SelectSingleNode( XPathExpressionsCache.Get["//ProjectInfo/Project"] );

			XPathNavigator platformsPropertyListNav = WwiseDocumentHelpers.GetPropertyListNavigator( projectNav );

			foreach ( String platform in s_platforms )
			{
				// Every listed platform gets an empty pre-generation description, whatever the
				// post-generation step was.
				WwiseDocumentHelpers.AddProperty( platformsPropertyListNav, "SoundBankPreGenerateCustomCmdDescription", "string", "", platform );
			}

			{
				// The string is compared textually, so only an exact "0" or "1" takes the else
				// branch.
				String postGenStep = GetCurrentPostGenStep( projectDoc );

				// 0 = None, 1 = Copy Streamed Files.
				if ( ( postGenStep != "0" ) && ( postGenStep != "1" ) )
				{
					// If it's custom, set an empty string.
					foreach ( String platform in s_platforms )
					{
						// For custom steps, only the description is added per platform; no
						// per-platform post-generation command line is written on this path.
						WwiseDocumentHelpers.AddProperty( platformsPropertyListNav, "SoundBankPostGenerateCustomCmdDescription", "string", "", platform );
					}
				}
				else
				{
					// Example: a step of "1" yields the description "Copy Streamed Files" and the
					// AkCopyStreamedFiles command line for every platform, while "0" yields an
					// empty description and an empty command line.
					String description = ( postGenStep == "0" ) ? "" : "Copy Streamed Files";
					String cmdLine = ( postGenStep == "0" ) ? "" : "\"$(WwiseExePath)\\tools\\AkCopyStreamedFiles.exe\" -info \"$(InfoFilePath)\" -outputpath \"$(SoundBankPath)\" -hideprogressui $(IsRunningFromCmdLine) -autoclose true";

					foreach ( String platform in s_platforms )
					{
						WwiseDocumentHelpers.AddProperty( platformsPropertyListNav, "SoundBankPostGenerateCustomCmdDescription", "string", description, platform );

						WwiseDocumentHelpers.AddOrUpdateProperty( platformsPropertyListNav,
																  "SoundBankPostGenerateCustomCmdLines",
																  "string",
																  cmdLine,
																  platform,
																  true );
					}
				}
			}

			// Add linked pre/post generation props
			WwiseDocumentHelpers.AddOrUpdateProperty( platformsPropertyListNav, "SoundBankPreGenerateCustomCmdLines", "string", "", "Linked", true );
			WwiseDocumentHelpers.AddOrUpdateProperty( platformsPropertyListNav, "SoundBankPostGenerateCustomCmdLines", "string", "", "Linked", true );

			return base.Migrate();
		}

		/// <summary>
		/// Returns the Linked SoundBankPostGenerateStep value as a string. The Project's own
		/// property list is checked before the shared property list, and "1" is returned when
		/// neither holds the value, so a project lacking the property takes the Copy Streamed Files
		/// path.
		/// </summary>
		private String GetCurrentPostGenStep( WwiseDocument in_projectDoc )
		{
			// Get linked override.
			XPathNavigator postGenNav = in_projectDoc.XmlDocument.CreateNavigator().SelectSingleNode( XPathExpressionsCache.Get
				["//ProjectInfo/Project/PropertyList/Property[@Name=\"SoundBankPostGenerateStep\"]/ValueList/Value[@Platform=\"Linked\"]"]
			);
			if ( null != postGenNav )
				return postGenNav.Value;

			// If none, get project value.
			postGenNav = in_projectDoc.XmlDocument.CreateNavigator().SelectSingleNode( XPathExpressionsCache.Get
				["//ProjectInfo/Project/SharedValues/SharedPropertyList/PropertyList/Property[@Name=\"SoundBankPostGenerateStep\"]/ValueList/Value[@Platform=\"Linked\"]"]
			);
			if ( null != postGenNav )
				return postGenNav.Value;
			
			// Property does not exist, assume Copy Streamed Media.
			return "1";
		}
	}
}

/*
 * Sets SRConversionQuality to 1, per platform, on audio file sources whose SampleRate value for
 * that platform is below 24000. It applies only to project migrations, to documents still at the
 * source schema version, and to Actor-Mixer Hierarchy and Interactive Music Hierarchy work units.
 */
using System;
using System.Xml.XPath;

namespace MigrationLib.MigrationStep31to32
{
	/// <summary> 
	/// <para>
	/// <strong>Purpose:</strong> A new property was added to select the quality of the sample rate conversion.
	/// </para>
	/// </summary>
	class MigrationStep31to32 : MigrationStep
	{
		internal MigrationStep31to32( Migration in_migration )
			: base( in_migration )
		{}

		internal override Int32 TargetSchemaVersion
		{
			get { return 32; }
		}

		internal override bool Migrate()
		{
			ProjectMigration projectMigration = ( this.Migration as ProjectMigration );
			if ( projectMigration == null )
				return base.Migrate();

			foreach ( WwiseDocument doc in this.Migration.Documents )
			{
				if( doc.SchemaVersionAsNumber != this.SourceSchemaVersion )
					continue;

				if( projectMigration.GetWorkUnitSubDirFromWwiseDocument( doc ) != @"Actor-Mixer Hierarchy" && projectMigration.GetWorkUnitSubDirFromWwiseDocument( doc ) != @"Interactive Music Hierarchy" )
					continue;

				XPathNodeIterator iterator;

				// Migrate conversionSetting.
				iterator = doc.XmlDocument.CreateNavigator().Select( XPathExpressionsCache.Get["//AudioFileSource/PropertyList/Property[@Name=\"SampleRate\"]"] );
				foreach( XPathNavigator sampleRateProp in iterator )
				{
					// The clone is moved up to the enclosing PropertyList and handed to
					// AddOrUpdateProperty, while the loop's own navigator stays on the SampleRate
					// property.
					XPathNavigator sampleRate = sampleRateProp.Clone();
					sampleRate.MoveToParent();
					XPathNodeIterator propertyValues = sampleRateProp.SelectSingleNode("ValueList").SelectChildren( "Value", "" );
					foreach( XPathNavigator propertyVal in propertyValues )
					{
						// Each platform's value is tested on its own. Example: a Windows value of
						// 22050 adds SRConversionQuality 1 for Windows, while 48000 adds nothing
						// for that platform.
						if ( Double.Parse( propertyVal.Value ) < 24000 )
						{
							WwiseDocumentHelpers.AddOrUpdateProperty(sampleRate, "SRConversionQuality", "int32", "1", propertyVal.GetAttribute("Platform",""), false);
						}
					}
				}
			}

			return base.Migrate();
		}
	}
}

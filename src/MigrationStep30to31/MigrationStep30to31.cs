/*
 * Adds an InitialValue property to each GameParameter in Game Parameters work units, set to the
 * midpoint of the parameter's Min and Max. Only project migrations are handled, and only documents
 * still at the source schema version. A missing Min defaults to 0 and a missing Max to 100, so a
 * parameter with neither property gets 50.
 */
using System;
using System.Globalization;
using System.Xml.XPath;

namespace MigrationLib.MigrationStep30to31
{
	/// <summary> 
	/// <para>
	/// <strong>Purpose:</strong> Add InitialValue parameters.
	/// </para>
	/// </summary>
	class MigrationStep30to31 : MigrationStep
	{
		internal MigrationStep30to31( Migration in_migration )
			: base( in_migration )
		{}

		internal override Int32 TargetSchemaVersion
		{
			get { return 31; }
		}

		internal override bool Migrate()
		{
			ProjectMigration projectMigration = ( this.Migration as ProjectMigration );
			if ( projectMigration == null )
				return base.Migrate();

			foreach ( WwiseDocument doc in this.Migration.Documents )
			{
				if ( doc.SchemaVersionAsNumber != this.SourceSchemaVersion )
					continue;

				if ( projectMigration.GetWorkUnitSubDirFromWwiseDocument( doc ) != @"Game Parameters" )
					continue;

				XPathNodeIterator iterator = doc.XmlDocument.CreateNavigator().Select( XPathExpressionsCache.Get["//GameParameter"] );

				foreach ( XPathNavigator gameParam in iterator )
				{
					Double min = 0.0;
					Double max = 100.0;

					XPathNavigator minElement = gameParam.SelectSingleNode( "PropertyList/Property[@Name=\"Min\"]/ValueList/Value" );
					if ( null != minElement )
						min = Double.Parse( minElement.Value, CultureInfo.InvariantCulture );

					XPathNavigator maxElement = gameParam.SelectSingleNode( "PropertyList/Property[@Name=\"Max\"]/ValueList/Value" );
					if ( null != maxElement )
						max = Double.Parse( maxElement.Value, CultureInfo.InvariantCulture );

					// Add property list if it does not exist.
					if ( null == gameParam.SelectSingleNode( "PropertyList" ) )
					{
						// Creates an empty PropertyList so the move into it below always succeeds.
						gameParam.AppendChildElement( null, "PropertyList", "", null );
					}

					// Add property.
					Double initValue = ( max + min ) / 2;
					// Moves the loop navigator into PropertyList before adding the property.
					// Example: Min -10 and Max 30 give an InitialValue of 10, written with the
					// invariant culture.
					gameParam.MoveToChild( "PropertyList", "" );
					WwiseDocumentHelpers.AddProperty( gameParam, "InitialValue", "Real64", initValue.ToString( CultureInfo.InvariantCulture ), "NotApplicable" );
				}
			}

			return base.Migrate();
		}
	}
}

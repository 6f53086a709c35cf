/*
 * Adds a Mac Platform entry to every ExcludedPlatformList that already lists Windows, in each
 * document at the source schema version. It applies to every migration type, not only project
 * migrations.
 */
using System;
using System.Xml.XPath;

namespace MigrationLib.MigrationStep34to35
{
	/// <summary> 
	/// <para>
	/// <strong>Purpose:</strong> Exclude the Mac platform wherever the Windows platform is excluded.
	/// </para>
	/// </summary>
	class MigrationStep34to35 : MigrationStep
	{
		internal MigrationStep34to35( Migration in_migration )
			: base( in_migration )
		{}

		internal override Int32 TargetSchemaVersion
		{
			get { return 35; }
		}

		internal override bool Migrate()
		{
			foreach ( WwiseDocument doc in this.Migration.Documents )
			{
				if ( doc.SchemaVersionAsNumber != this.SourceSchemaVersion )
					continue;

				XPathNodeIterator it = doc.XmlDocument.CreateNavigator().Select( XPathExpressionsCache.Get["//ExcludedPlatformList[Platform='Windows']"] );
				foreach ( XPathNavigator nav in it )
				{
					// The new entry is appended after the list's existing entries.
					nav.AppendChild( "<Platform>Mac</Platform>" );
				}
			}

			return base.Migrate();
		}
	}
}

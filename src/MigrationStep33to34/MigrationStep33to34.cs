/*
 * Copies every element that carries Platform="Windows" into a Mac twin, in each document at the
 * source schema version, for any migration type. Each copy is built from the element's outer XML
 * text and inserted as the first child of the same parent. ShortID-bearing elements inside the
 * copy then get fresh IDs. In the project document, values under the SoundBankPaths property are
 * not copied.
 */
using System;
using System.Xml.XPath;

namespace MigrationLib.MigrationStep33to34
{
	/// <summary> 
	/// <para>
	/// <strong>Purpose:</strong> Copy the values set for Windows to the Mac platform, and generate new IDs for the copied objects.
	/// </para>
	/// </summary>
	class MigrationStep33to34 : MigrationStep
	{
		internal MigrationStep33to34( Migration in_migration )
			: base( in_migration )
		{}

		internal override Int32 TargetSchemaVersion
		{
			get { return 34; }
		}

		internal override bool Migrate()
		{
			foreach ( WwiseDocument doc in this.Migration.Documents )
			{
				if ( doc.SchemaVersionAsNumber != this.SourceSchemaVersion )
					continue;

				MigrateUnlinkedProperties( doc );
			}

			return base.Migrate();
		}

		private static void MigrateUnlinkedProperties( WwiseDocument currentDoc )
		{
			XPathNodeIterator it = currentDoc.XmlDocument.CreateNavigator().Select( XPathExpressionsCache.Get["//*[@Platform='Windows']"] );
			foreach ( XPathNavigator currentNav in it )
			{
				// String.Replace rewrites every Platform="Windows" occurrence in the copied text,
				// not only the one on the root element.
				String migratedXmlNode = currentNav.OuterXml.Replace( "Platform=\"Windows\"", "Platform=\"Mac\"" );

				currentNav.MoveToParent(); //The node containing the object exists is not the current node. It is the parent.

				// Only in the project document, Windows values whose grandparent is the
				// SoundBankPaths property are skipped and left without a Mac copy.
				if ( currentDoc.DocumentType == "Project" )
				{
					XPathNavigator tmpNav = currentNav.Clone();
					tmpNav.MoveToParent();
					if ( tmpNav.Name == @"Property" )
					{
						if ( tmpNav.GetAttribute( "Name", "" ) == "SoundBankPaths" )
							continue;
					}
				}
				currentNav.PrependChild( migratedXmlNode );
				// The first move lands on the prepended copy and the second steps into its first
				// child; a copy with no children gets no new IDs.
				currentNav.MoveToFirstChild();
				if ( currentNav.MoveToFirstChild() )
				{
					XPathNodeIterator itIds = currentNav.Select( XPathExpressionsCache.Get["descendant-or-self::*/attribute::ShortID"] );
					foreach ( XPathNavigator navId in itIds )
					{
						// One new GUID feeds both the ShortID (through ShortIDGenerator) and the
						// braced ID attribute, so the two values match for each element.
						System.Guid newId = System.Guid.NewGuid();
						navId.MoveToAttribute( "ShortID", "" );
						navId.SetValue( ShortIDGenerator.Compute( newId ).ToString() );
						navId.MoveToParent();
						navId.MoveToAttribute( "ID", "" );
						navId.SetValue( "{" + newId + "}" );
					}
					if ( currentNav.Name == @"ConversionPlugin" )
					{
						currentNav.MoveToAttribute( "ID", "" );
						currentNav.SetValue( "{" + System.Guid.NewGuid() + "}" );
					}
				}
			}
		}
	}
}

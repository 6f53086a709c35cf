/*
 * Rebuilds music sequences and cues in schema 47 "Interactive Music Hierarchy" documents. Each
 * Sequence is replaced by a MusicTrackSequence, and each Cue by a MusicCue. Every new element gets
 * a new braced, upper-case GUID and is appended as the last child of the old element's parent.
 * Both methods read the old child elements strictly by position, and they delete the old elements
 * only after their loop ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using MigrationLib.Logging;

namespace MigrationLib.MigrationStep47to48
{
	class MigrationStep47to48 : MigrationStep
	{
		internal MigrationStep47to48(Migration in_migration) : base(in_migration)
		{ }

		internal override int TargetSchemaVersion
		{
			get
			{
				return 48;
			}
		}

		internal override bool Migrate()
		{
            // Migrate sound structure
			List<WwiseDocument> documents = this.Migration.Documents;
			foreach (var currentDoc in documents)
			{
				string directory = Path.GetDirectoryName(currentDoc.FileFullPath);

                if (currentDoc.SchemaVersionAsNumber == SourceSchemaVersion
                    && directory.EndsWith("Interactive Music Hierarchy"))
				{
					MigrateSequences(currentDoc);
					MigrateCues(currentDoc);
				}
			}

            return base.Migrate();
		}

        private void MigrateSequences(WwiseDocument currentDoc)
        {
            var toDelete = new List<XPathNavigator>();
            var oldSequences = currentDoc.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//Sequence"]);
            foreach (XPathNavigator oldSequence in oldSequences)
            {
                var save = oldSequence.Clone();
                oldSequence.MoveToParent();
                // The new element is appended to the parent rather than put in the old element's
                // place. Once the old one is deleted, the new one ends up last among its siblings.
                using (XmlWriter writer = oldSequence.AppendChild())
                {
                    writer.WriteStartElement("MusicTrackSequence");
                    writer.WriteAttributeString("Name", "");
                    writer.WriteAttributeString("ID", System.Guid.NewGuid().ToString("B").ToUpper());

                    writer.WriteStartElement("ClipList");
                    // Each child of the old Sequence becomes one MusicClip. The clip's first three
                    // children, in order, give PlayAt, BeginTrimOffset and EndTrimOffset, and its
                    // fourth child is copied whole after the PropertyList.
                    if (save.MoveToFirstChild())
                    {
                        do
                        {
                            //===
                            writer.WriteStartElement("MusicClip");
                            writer.WriteAttributeString("Name", "");
                            writer.WriteAttributeString("ID", System.Guid.NewGuid().ToString("B").ToUpper());
                            //===
                            writer.WriteStartElement("PropertyList");
                            //=
                            save.MoveToFirstChild();
                            writer.WriteStartElement("Property");
                            writer.WriteAttributeString("Name", "PlayAt");
                            writer.WriteAttributeString("Type", "Real64");
                            // The text value of the child is copied into the Value attribute as it
                            // stands, without parsing.
                            writer.WriteAttributeString("Value", save.Value);
                            writer.WriteEndElement();
                            //=
                            save.MoveToNext();
                            writer.WriteStartElement("Property");
                            writer.WriteAttributeString("Name", "BeginTrimOffset");
                            writer.WriteAttributeString("Type", "Real64");
                            writer.WriteAttributeString("Value", save.Value);
                            writer.WriteEndElement();
                            //=
                            save.MoveToNext();
                            writer.WriteStartElement("Property");
                            writer.WriteAttributeString("Name", "EndTrimOffset");
                            writer.WriteAttributeString("Type", "Real64");
                            writer.WriteAttributeString("Value", save.Value);
                            writer.WriteEndElement();
                            //===
                            writer.WriteEndElement();
                            //===
                            save.MoveToNext();
                            // WriteSubtree copies the fourth child, including its own element,
                            // into the MusicClip.
                            save.WriteSubtree(writer);
                            // Returns from the fourth child to the clip element, so that
                            // MoveToNext moves on to the next clip.
                            save.MoveToParent();
                            //===
                            writer.WriteEndElement();
                        }
                        while (save.MoveToNext());
                        // Returns to the Sequence, so the clone recorded for deletion is the whole
                        // old Sequence.
                        save.MoveToParent();
                    }
                    writer.WriteEndElement();

                    writer.WriteEndElement();

                    toDelete.Add(save.Clone());
                }
            }

            foreach (var node in toDelete)
            {
                node.DeleteSelf();
            }
        }


        /// <summary>
        /// Reads the children of each Cue by position. The first child (name) is skipped. The
        /// second gives the Name attribute, which becomes empty when it reads "Custom Cue". The
        /// third gives CueType through ConvertCueTypeToInt. The fourth gives TimeMs.
        /// </summary>
        private void MigrateCues(WwiseDocument currentDoc)
        {
            var toDelete = new List<XPathNavigator>();
            var oldCues = currentDoc.XmlDocument.CreateNavigator().Select(XPathExpressionsCache.Get["//Cue"]);
            foreach (XPathNavigator oldCue in oldCues)
            {
                var save = oldCue.Clone();
                oldCue.MoveToParent();
                using (XmlWriter writer = oldCue.AppendChild())
                {
                    writer.WriteStartElement("MusicCue");
                    //=
                    save.MoveToFirstChild();    // name
                    save.MoveToNext();          // custom cue name
                    writer.WriteAttributeString("Name", (save.Value == "Custom Cue" ? "" : save.Value));
                    writer.WriteAttributeString("ID", System.Guid.NewGuid().ToString("B").ToUpper());

                    writer.WriteStartElement("PropertyList");
                    //=
					save.MoveToNext();          // type
                    writer.WriteStartElement("Property");
                    writer.WriteAttributeString("Name", "CueType");
                    writer.WriteAttributeString("Type", "int16");
                    writer.WriteAttributeString("Value", ConvertCueTypeToInt(save.Value));
                    writer.WriteEndElement();
                    //=
                    save.MoveToNext();          // trigger time
                    writer.WriteStartElement("Property");
                    writer.WriteAttributeString("Name", "TimeMs");
                    writer.WriteAttributeString("Type", "Real64");
                    writer.WriteAttributeString("Value", save.Value);
                    writer.WriteEndElement();
                    writer.WriteEndElement();

                    writer.WriteEndElement();
                }

                //=
                save.MoveToParent();
                toDelete.Add(save.Clone());
            }

            foreach (var node in toDelete)
            {
                node.DeleteSelf();
            }
        }

        /// <summary>
        /// "Entry" maps to "0" and "Exit" to "1". Any other text, including an empty string, maps
        /// to "2".
        /// </summary>
        private string ConvertCueTypeToInt(string type)
        {
            if (type == "Entry")
                return "0";
            else if (type == "Exit")
                return "1";
            return "2";
        }
	}
}

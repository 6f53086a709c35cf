/*
 * Plays the part of the authoring program that calls the library: it collects a project's work
 * units and user settings, migrates them with the project file to the current schema, saves them
 * and deletes from disk the files that the migration reported deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using MigrationLib;
using MigrationLib.Logging;

namespace MigrationExample
{
    class Program
    {
        static int Main(string[] in_args)
        {
            // Exit code 2 marks wrong usage; 1 below marks a missing file or a failed migration or
            // save.
            if (in_args.Length != 1)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- path/to/Project.wproj");
                return 2;
            }

            string projectFile = Path.GetFullPath(in_args[0]);
            if (!File.Exists(projectFile))
            {
                Console.Error.WriteLine("Not a valid project file: " + projectFile);
                return 1;
            }

            List<string> files = new List<string>();
            foreach (string pattern in new string[] { "*.wwu", "*.wsettings" })
                files.AddRange(Directory.GetFiles(Path.GetDirectoryName(projectFile), pattern, SearchOption.AllDirectories));
            // Ordinal sorting makes the order independent of the file system and of the current
            // culture. The project file is put first only after the sort, ahead of the sorted
            // files.
            files.Sort(StringComparer.Ordinal);
            files.Insert(0, projectFile);

            // Starting at int.MaxValue lets the first file lower the minimum. A file whose version
            // cannot be read yields 0, so one such file makes the whole migration start from 0.
            int lowestVersion = int.MaxValue;
            foreach (string file in files)
                lowestVersion = Math.Min(lowestVersion, ReadSchemaVersion(file));

            // Subscribed before the migration object is built, so any message logged from then on
            // is printed.
            Logger.NewMessageEvent += PrintMessage;

            using (ProjectMigration migration = new ProjectMigration(projectFile, files))
            {
                Console.WriteLine("Files to migrate:");
                foreach (string file in migration.FilesToMigrate)
                    Console.WriteLine("  " + file);

                List<string> deletedFiles;
                string errorMessage;
                if (!migration.Migrate(lowestVersion, out deletedFiles, out errorMessage))
                {
                    Console.Error.WriteLine("Migration failed: " + errorMessage);
                    return 1;
                }

                // Saving comes before deleting, so a failed save returns with the reported files
                // still on disk.
                if (!migration.Save())
                {
                    Console.Error.WriteLine("Save failed: a file to write is read-only or could not be written");
                    return 1;
                }

                foreach (string file in deletedFiles)
                    File.Delete(file);

                Console.WriteLine("Modified files:");
                foreach (string file in migration.ModifiedFiles)
                    Console.WriteLine("  " + file);
                Console.WriteLine("Deleted files:");
                foreach (string file in deletedFiles)
                    Console.WriteLine("  " + file);
            }

            return 0;
        }

        /// <summary>
        /// Reads the root's SchemaVersion; a file without a readable one counts as version 0.
        /// </summary>
        static int ReadSchemaVersion(string in_file)
        {
            try
            {
                using (XmlReader reader = XmlReader.Create(in_file))
                {
                    // MoveToContent skips the XML declaration, comments and whitespace to reach
                    // the root element. A missing attribute passes null to int.Parse, which throws
                    // and is caught.
                    reader.MoveToContent();
                    return int.Parse(reader.GetAttribute("SchemaVersion"));
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }

        static void PrintMessage(LogMessage in_message)
        {
            // Prints the MessageID name of the numeric ID, then each token value after a space.
            // For example, an ID with tokens a and b prints 'Name a b'; an ID outside the enum
            // prints as its number.
            Console.WriteLine(((MessageID)in_message.ID) + string.Concat(in_message.Tokens.Select(t => " " + t.Value)));
        }
    }
}

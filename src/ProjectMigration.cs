/*
 * Drives migration for a whole project rooted at one project file. It refuses to migrate unless
 * that file's root Type is "Project". It saves modified documents only after checking that none of
 * the existing files is read-only. It also maps each document path to the first folder below the
 * project directory, which migration steps use to classify work units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;

namespace MigrationLib
{
    /// <summary>
    /// Project Wwise document for migration 
    /// </summary>
    public class ProjectMigration : Migration
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="projectFile">full name of Wwise Project file</param>
        /// <param name="in_filesToMigrate">files to migrate in new paths, relative from Wwise proj directory</param>
        public ProjectMigration(string projectFile, List<string> in_filesToMigrate)
            : base(projectFile, in_filesToMigrate)
        {
        }

        /// <summary>
        /// Migrate Wwise project file loaded
        /// </summary>
        /// <param name="lowestVersion">lowest version to stop at</param>
        /// <param name="out_filesDeleted">list of files deleted in the migration process</param>
        /// <param name="out_strErrorMessage">error to display to user</param>
        /// <returns></returns>
        public override bool Migrate(int lowestVersion, out List<string> out_filesDeleted, out string out_strErrorMessage)
        {
            // DocumentType returns "" when the root cannot be read, so an unreadable file also
            // takes the error branch.
            if (this.GetDocument(ProjectFileFullPath).DocumentType == "Project")
            {
                return base.Migrate(lowestVersion, out out_filesDeleted, out out_strErrorMessage);
            }
            else
            {
                out_strErrorMessage = "Invalid document type for project file";
                // On this path out_filesDeleted is null, not an empty list.
                out_filesDeleted = null;
                return false;
            }
        }

        /// <summary>
        /// Accesses the Project file Path
        /// </summary>
        public string ProjectFileFullPath
        {
            get
            { 
                return InitiatingFile; 
            }
        }

        /// <summary>
        /// Save each file migrated in Wwise project
        /// </summary>
        /// <returns> true if all files could be saved </returns>
        public bool Save()
        {
            bool bSaveOk = true;

            try
            {
                // check read only
                foreach (WwiseDocument doc in ModifiedDoc)
                {
                    // Files that do not exist yet have no attributes to check and are allowed
                    // through.
                    if (doc.FileExists)
                    {
                        // The loop breaks on the first read-only file, so a later writable file
                        // cannot reset the flag to true.
                        bSaveOk = (File.GetAttributes(doc.FileFullPath) & FileAttributes.ReadOnly) == 0;
                    }

                    if (!bSaveOk)
                    {
                        break;
                    }
                }

                // The save is all or nothing for read-only files: one read-only file blocks every
                // save. Only XmlException becomes false. Other exceptions thrown by Save reach the
                // caller.
                if (bSaveOk)
                {
                    foreach (WwiseDocument doc in ModifiedDoc)
                    {
                        // WwiseDocument.Save writes only documents that are dirty.
                        doc.Save();
                    }
                }
            }
            catch (XmlException)
            {
                bSaveOk = false;
            }

            return bSaveOk;
        }

        internal string ProjectFileName
        {
            get
            {
                return Path.GetFileName(ProjectFileFullPath);
            }
        }

        internal string ProjectDirectory
        {
            get
            {
                return Path.GetDirectoryName(ProjectFileFullPath);
            }
        }

        // Returns the WorkUnit's sub directory from a WwiseDocument
        // Returns a copy of in_wwiseDoc filename, if the WwiseDocument is loaded from a work unit that is at the Wwise Project root
        internal string GetWorkUnitSubDirFromWwiseDocument(WwiseDocument in_wwiseDoc)
        {
            // The project file itself yields "".
            string relativePath = "";

            if (in_wwiseDoc.FileFullPath != ProjectFileFullPath)
            {
                string wwiseProjDirectory = Path.GetDirectoryName(ProjectFileFullPath);
                 // remove the wwise project directory path from file path, +1 for the separator character
                string workUnitRelativeFilePath = in_wwiseDoc.FileFullPath.Substring(wwiseProjDirectory.Length + 1); 
                // The platform's directory separator is used. The path must start with the project
                // directory. Example: project C:\P\P.wproj with C:\P\States\Default Work Unit.wwu
                // gives "States", and C:\P\x.wwu gives "x.wwu".
                int nIndexToFirstBackslash = workUnitRelativeFilePath.IndexOf(Path.DirectorySeparatorChar);

                // if the file is at the WwiseProj root directory
                if (nIndexToFirstBackslash == -1)
                {
                    relativePath = workUnitRelativeFilePath;
                }
                else
                {
                    relativePath = workUnitRelativeFilePath.Substring(0, nIndexToFirstBackslash);
                }
            }

            return relativePath;
        } 
    }
}

/*
 * Drives a chain of schema upgrades over a set of files held in memory. The constructor checks
 * that the initiating file exists, creates the steps 20→21 through 55→56 in ascending order, and
 * loads one document per listed file into a cache keyed by full path. Migrate runs, in list order,
 * each step whose target version is above the caller's lowest version, and stops at the first
 * failure or exception. Steps reach the shared cache through Documents and GetDocument, which
 * loads unseen paths on demand, and report removals through DeleteWwiseDocument; Migrate hands
 * those paths back. Dispose nulls the cache, so it must come after every other call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using MigrationLib.MigrationStep20to21;
using MigrationLib.MigrationStep21to22;
using MigrationLib.MigrationStep22to23;
using MigrationLib.MigrationStep23to24;
using MigrationLib.MigrationStep24to25;
using MigrationLib.MigrationStep25to26;
using MigrationLib.MigrationStep26to27;
using MigrationLib.MigrationStep27to28;
using MigrationLib.MigrationStep28to29;
using MigrationLib.MigrationStep29to30;
using MigrationLib.MigrationStep30to31;
using MigrationLib.MigrationStep31to32;
using MigrationLib.MigrationStep32to33;
using MigrationLib.MigrationStep33to34;
using MigrationLib.MigrationStep34to35;
using MigrationLib.MigrationStep35to36;
using MigrationLib.MigrationStep36to37;
using MigrationLib.MigrationStep37to38;
using MigrationLib.MigrationStep38to39;
using MigrationLib.MigrationStep39to40;
using MigrationLib.MigrationStep40to41;
using MigrationLib.MigrationStep41to42;
using MigrationLib.MigrationStep42to43;
using MigrationLib.MigrationStep43to44;
using MigrationLib.MigrationStep44to45;
using MigrationLib.MigrationStep45to46;
using MigrationLib.MigrationStep46to47;
using MigrationLib.MigrationStep47to48;
using MigrationLib.MigrationStep48to49;
using MigrationLib.MigrationStep49to50;
using MigrationLib.MigrationStep50to51;
using MigrationLib.MigrationStep51to52;
using MigrationLib.MigrationStep52to53;
using MigrationLib.MigrationStep53to54;
using MigrationLib.MigrationStep54to55;
using MigrationLib.MigrationStep55to56;

using MigrationLib.Logging;

namespace MigrationLib
{
    /// <summary>
    /// Implements the migration.
    /// </summary>
    public abstract class Migration : IDisposable
    {
        /// <summary>
        /// Creates a migration.
        /// </summary>
        /// <param name="initiatingFile">The full path of the file that initiated the migration.</param>
        /// <param name="in_filesToMigrate">The list of work unit files.</param>
        public Migration(string initiatingFile, List<string> in_filesToMigrate)
        {
            m_initiatingFile = initiatingFile;

            // The check runs before any step or document is created, so a missing file throws
            // FileNotFoundException with nothing loaded; the listed work unit files are not
            // checked here.
            if (!File.Exists(m_initiatingFile))
                throw new FileNotFoundException("Not a valid project file", m_initiatingFile);

            // create the steps that will be executed
            m_migrationSteps.Add(new MigrationStep20to21.MigrationStep20to21(this));
            // The list order is the run order. Each step only changes documents whose version
            // equals its source version and then stamps them with its target, so a document at 24
            // is carried 24→25→26 and onward by the steps that follow, within one Migrate call.
            m_migrationSteps.Add(new MigrationStep21to22.MigrationStep21to22(this));
            m_migrationSteps.Add(new MigrationStep22to23.MigrationStep22to23(this));
            m_migrationSteps.Add(new MigrationStep23to24.MigrationStep23to24(this));
            m_migrationSteps.Add(new MigrationStep24to25.MigrationStep24to25(this));
            m_migrationSteps.Add(new MigrationStep25to26.MigrationStep25to26(this));
            m_migrationSteps.Add(new MigrationStep26to27.MigrationStep26to27(this));
            m_migrationSteps.Add(new MigrationStep27to28.MigrationStep27to28(this));
            m_migrationSteps.Add(new MigrationStep28to29.MigrationStep28to29(this));
            m_migrationSteps.Add(new MigrationStep29to30.MigrationStep29to30(this));
            m_migrationSteps.Add(new MigrationStep30to31.MigrationStep30to31(this));
            m_migrationSteps.Add(new MigrationStep31to32.MigrationStep31to32(this));
            m_migrationSteps.Add(new MigrationStep32to33.MigrationStep32to33(this));
            m_migrationSteps.Add(new MigrationStep33to34.MigrationStep33to34(this));
            m_migrationSteps.Add(new MigrationStep34to35.MigrationStep34to35(this));
            m_migrationSteps.Add(new MigrationStep35to36.MigrationStep35to36(this));
            m_migrationSteps.Add(new MigrationStep36to37.MigrationStep36to37(this));
            m_migrationSteps.Add(new MigrationStep37to38.MigrationStep37to38(this));
            m_migrationSteps.Add(new MigrationStep38to39.MigrationStep38to39(this));
            m_migrationSteps.Add(new MigrationStep39to40.MigrationStep39to40(this));
            m_migrationSteps.Add(new MigrationStep40to41.MigrationStep40to41(this));
            m_migrationSteps.Add(new MigrationStep41to42.MigrationStep41to42(this));
            m_migrationSteps.Add(new MigrationStep42to43.MigrationStep42to43(this));
            m_migrationSteps.Add(new MigrationStep43to44.MigrationStep43to44(this));
            m_migrationSteps.Add(new MigrationStep44to45.MigrationStep44to45(this));
            m_migrationSteps.Add(new MigrationStep45to46.MigrationStep45to46(this));
            m_migrationSteps.Add(new MigrationStep46to47.MigrationStep46to47(this));
            m_migrationSteps.Add(new MigrationStep47to48.MigrationStep47to48(this));
            m_migrationSteps.Add(new MigrationStep48to49.MigrationStep48to49(this));
            m_migrationSteps.Add(new MigrationStep49to50.MigrationStep49to50(this));
            m_migrationSteps.Add(new MigrationStep50to51.MigrationStep50to51(this));
            m_migrationSteps.Add(new MigrationStep51to52.MigrationStep51to52(this));
            m_migrationSteps.Add(new MigrationStep52to53.MigrationStep52to53(this));
            m_migrationSteps.Add( new MigrationStep53to54.MigrationStep53to54(this));
            m_migrationSteps.Add( new MigrationStep54to55.MigrationStep54to55(this));
            m_migrationSteps.Add(new MigrationStep55to56.MigrationStep55to56(this));

            // Only the first step validates by default. The ValidateAtEachStep setter skips this
            // step, so it keeps validating whatever value that setter is given.
            m_migrationSteps[0].ValidateEachDocument = true;

            // create Wwise documents from files
            foreach (string szFile in in_filesToMigrate)
                CreateWwiseDocument(szFile);
        }

        /// <summary>
        /// Executes the migration.
        /// </summary>
        /// <param name="out_filesDeleted">Files that are present on disk and that have been deleted by the migration.</param>
        /// <param name="out_strErrorMessage">Error message in case there was a problem during the migration.</param>
        /// <returns>Returns true if it succeeds, false otherwise.</returns>
        public virtual bool Migrate(int lowestVersion, out List<string> out_filesDeleted, out string out_strErrorMessage)
        {
            out_strErrorMessage = "";

            bool bResult = true;

            // process each migration step one after another
            foreach (MigrationStep step in m_migrationSteps)
            {
                // Example: with lowestVersion 24, the steps targeting 21 to 24 are skipped and the
                // run starts at 24→25; a step whose target equals lowestVersion is skipped. A
                // document above lowestVersion is left alone until the chain reaches its version.
                if (lowestVersion < step.TargetSchemaVersion)
                {
                    try
                    {
                        // A false result ends the loop: later steps do not run, and changes that
                        // earlier steps made to cached documents stay in memory.
                        if (!step.Migrate())
                        {
                            bResult = false;
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        // Only the message is kept. The exception itself is dropped, and the
                        // deleted-files list below is still filled.
                        out_strErrorMessage = e.Message;
                        bResult = false;
                        break;                        
                    }
                }
            }

            // Copied, so the caller's list is independent of the internal one. It holds every path
            // passed to DeleteWwiseDocument, including paths from a run that then failed, and it
            // repeats a path that was deleted twice.
            out_filesDeleted = new List<string>(m_filesDeleted);

            return bResult;
        }

        public virtual void Dispose()
        {
            // After this the cache is null, so GetDocument, Documents, ModifiedFiles,
            // FilesToMigrate, DeleteWwiseDocument and a second Dispose all throw
            // NullReferenceException.
            m_wwiseDocumentsCache.Clear();
            m_wwiseDocumentsCache = null;
        }

        /// <summary>
        /// Deletes a given Wwise document. This method is used to inform the engine, that a given Wwise document, doesn't need to be
        /// saved since it has been deleted. This method doesn't delete the actual file on disk.
        /// </summary>
        /// <param name="in_fileFullPath">Full path this Wwise document. The path is expected to be unique.</param>
        public void DeleteWwiseDocument(string in_fileFullPath)
        {
            // An unknown path is removed silently but is still recorded. A later GetDocument on a
            // removed path loads the file again, because the cache no longer holds it.
            m_wwiseDocumentsCache.Remove(in_fileFullPath);
            m_filesDeleted.Add(in_fileFullPath);
        }

        /// <summary>
        /// Gets a list of Wwise documents that have been modified.
        /// </summary>
        internal IEnumerable<WwiseDocument> ModifiedDoc { get { return m_wwiseDocumentsCache.Values.Where(doc => doc.WasModified); } }

        /// <summary>
        /// Gets a list of Wwise documents that have been modified.
        /// </summary>
        public IEnumerable<string> ModifiedFiles { get { return ModifiedDoc.Select(doc => doc.FileFullPath); } }

        /// <summary>
        /// Lists the cached documents whose version is below the last step's target. With steps
        /// ending at 55→56, a document at 55 is listed and one at 56 is not.
        /// </summary>
        public IEnumerable<string> FilesToMigrate
        {
            get
            {
                List<string> filesToMigrate = new List<string>();
                MigrationStep lastStep = m_migrationSteps[m_migrationSteps.Count - 1];
                foreach (var item in this.Documents)
		        {
                    if(item.SchemaVersionAsNumber < lastStep.TargetSchemaVersion)
                    {
                        filesToMigrate.Add(item.FileFullPath);
                    }
                }

                return filesToMigrate;
            }
        }

        /// <summary>
        /// The getter returns the stored flag, not the steps' own flags. The setter pushes the
        /// value to every step except the first.
        /// </summary>
        public bool ValidateAtEachStep { get { return m_bValidateAtEachStep; } set { m_bValidateAtEachStep = value; foreach (MigrationStep step in m_migrationSteps.Skip(1)) step.ValidateEachDocument = value; } }

        /// <summary>
        /// Gets a Wwise document corresponding to a given file full path.
        /// </summary>
        /// <param name="in_filePath">Wwise document file full path.</param>
        /// <returns></returns>
        internal WwiseDocument GetDocument(string in_filePath)
        {
            // Loads lazily: a path not yet cached is read into a new document and cached, so
            // repeated calls with the same string return the same instance.
            if (!m_wwiseDocumentsCache.ContainsKey(in_filePath))
                CreateWwiseDocument(in_filePath);

            return m_wwiseDocumentsCache[in_filePath];
        }

        /// <summary>
        /// Returns a new list on each call, so steps can loop over it while calling GetDocument or
        /// DeleteWwiseDocument without breaking the enumeration; documents added during such a loop
        /// are not in it.
        /// </summary>
        internal List<WwiseDocument> Documents { get { return new List<WwiseDocument>(m_wwiseDocumentsCache.Values); } }

        protected string InitiatingFile { get { return m_initiatingFile; } }
        
        #region private

        private void CreateWwiseDocument(string in_fileFullPath)
        {
            // Keys use the dictionary's default ordinal, case-sensitive comparison. A duplicate
            // path therefore loads only once, but two spellings of the same file, for example with
            // different letter case, load twice.
            if (!m_wwiseDocumentsCache.ContainsKey(in_fileFullPath))
                m_wwiseDocumentsCache[in_fileFullPath] = new WwiseDocument(in_fileFullPath);
        }

        private string m_initiatingFile;
        private List<MigrationStep> m_migrationSteps = new List<MigrationStep>();
        private List<string> m_filesDeleted = new List<string>();

        private Dictionary<string, WwiseDocument> m_wwiseDocumentsCache = new Dictionary<string, WwiseDocument>();

        bool m_bValidateAtEachStep = false;
        #endregion
    }
} 

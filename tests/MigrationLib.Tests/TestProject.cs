/*
 * Test helper: a project folder in a temporary directory, holding a project file and the work
 * units a test adds, migrated and saved as the example program does it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.XPath;
using MigrationLib.Logging;
using Xunit;

// The logger is static, so tests that listen to it must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MigrationLib.Tests
{
    /// <summary>
    /// Project folder with "P.wproj" at its root; paths given to it are relative to that folder.
    /// </summary>
    class TestProject : IDisposable
    {
        internal TestProject(int in_version, string in_projectContent = "")
        {
            m_version = in_version;
            m_directory = Directory.CreateTempSubdirectory("migration").FullName;
            ProjectFile = Add("P.wproj", "<ProjectInfo><Project Name='P'>" + in_projectContent + "</Project></ProjectInfo>", in_version, "Project");
        }

        internal string ProjectFile;
        internal List<string> FilesToMigrateBefore, FilesToMigrateAfter, ModifiedFiles, DeletedFiles;
        internal List<LogMessage> Messages = new List<LogMessage>();
        internal string Error;
        internal bool Saved;

        /// <summary>
        /// Writes a document with the given root content; the version defaults to the project's.
        /// </summary>
        internal string Add(string in_relativePath, string in_content, int in_version = 0, string in_type = "WorkUnit", string in_rootId = null)
        {
            int version = in_version == 0 ? m_version : in_version;
            string path = Path.Combine(m_directory, in_relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, string.Format("<?xml version='1.0' encoding='utf-8'?><WwiseDocument Type='{0}'{1} SchemaVersion='{2}'>{3}</WwiseDocument>",
                in_type, in_rootId == null ? "" : " ID='" + in_rootId + "'", version, in_content));
            m_versions[path] = version;
            return path;
        }

        /// <summary>
        /// Migrates the project file first, then the other files sorted by path, from the lowest
        /// version among them unless one is given, and saves them when the migration succeeds.
        /// </summary>
        internal bool Migrate(int in_lowestVersion = 0)
        {
            List<string> files = m_versions.Keys.Where(f => f != ProjectFile).OrderBy(f => f, StringComparer.Ordinal).ToList();
            files.Insert(0, ProjectFile);

            Logger.NewMessageHandler handler = in_message => Messages.Add(in_message);
            Logger.NewMessageEvent += handler;
            try
            {
                using (ProjectMigration migration = new ProjectMigration(ProjectFile, files))
                {
                    FilesToMigrateBefore = migration.FilesToMigrate.ToList();
                    bool bResult = migration.Migrate(in_lowestVersion == 0 ? m_versions.Values.Min() : in_lowestVersion, out DeletedFiles, out Error);
                    if (bResult)
                        Saved = migration.Save();
                    FilesToMigrateAfter = migration.FilesToMigrate.ToList();
                    ModifiedFiles = migration.ModifiedFiles.ToList();
                    return bResult;
                }
            }
            finally
            {
                Logger.NewMessageEvent -= handler;
            }
        }

        internal string FullPath(string in_relativePath)
        {
            return Path.Combine(m_directory, in_relativePath);
        }

        internal int Count(string in_relativePath, string in_xpath)
        {
            return Navigator(in_relativePath).Select(in_xpath).Count;
        }

        /// <summary>
        /// Value of the first node the XPath selects, or null when it selects none.
        /// </summary>
        internal string Value(string in_relativePath, string in_xpath)
        {
            XPathNavigator node = Navigator(in_relativePath).SelectSingleNode(in_xpath);
            return node == null ? null : node.Value;
        }

        /// <summary>
        /// Tokens of each message with the given ID, in the order they were logged.
        /// </summary>
        internal List<string[]> Logged(MessageID in_id)
        {
            return Messages.Where(m => m.ID == (int)in_id).Select(m => m.Tokens.Select(t => t.Value).ToArray()).ToList();
        }

        XPathNavigator Navigator(string in_relativePath)
        {
            return new XPathDocument(Path.Combine(m_directory, in_relativePath)).CreateNavigator();
        }

        public void Dispose()
        {
            foreach (string file in Directory.GetFiles(m_directory, "*", SearchOption.AllDirectories))
                File.SetAttributes(file, FileAttributes.Normal);
            Directory.Delete(m_directory, true);
        }

        int m_version;
        string m_directory;
        Dictionary<string, int> m_versions = new Dictionary<string, int>();
    }

    /// <summary>
    /// Runs the test in the given culture until disposed.
    /// </summary>
    class CultureScope : IDisposable
    {
        internal CultureScope(string in_name)
        {
            CultureInfo.CurrentCulture = new CultureInfo(in_name);
        }

        public void Dispose()
        {
            CultureInfo.CurrentCulture = m_culture;
        }

        CultureInfo m_culture = CultureInfo.CurrentCulture;
    }
}

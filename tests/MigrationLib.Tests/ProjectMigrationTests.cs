/*
 * Tests the library end to end by building throw-away projects with TestProject, running a
 * ProjectMigration or a Migration subclass over them and inspecting the files, the lists the
 * migration exposes and the messages logged. Most tests start from a schema version, let
 * TestProject.Migrate pick the lowest version and save on success. The last test listens to the
 * static Logger directly, adding its handler and removing it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using MigrationLib.Logging;
using Xunit;

namespace MigrationLib.Tests
{
    /// <summary>
    /// The jobs of the library as a whole: the chain of steps, its entry checks, saving and logging.
    /// </summary>
    public class ProjectMigrationTests
    {
        /// <summary>
        /// Relative path of the events work unit that several tests add next to P.wproj.
        /// </summary>
        const string Events = "Events/Default Work Unit.wwu";

        [Fact]
        public void ProjectAndWorkUnitAreRaisedFrom20To56()
        {
            // The project file's Project element holds an empty DefaultOutputBus, which must be
            // gone after migration.
            using (TestProject p = new TestProject(20, "<DefaultOutputBus/>"))
            {
                string workUnit = p.Add(Events, "<Events><Event Name='E' ID='{00000000-0000-0000-0000-0000000000E1}'/></Events>");

                // With no version given, the chain starts from the lowest version among the files,
                // here 20.
                Assert.True(p.Migrate());

                Assert.True(p.Saved);
                Assert.Equal("56", p.Value("P.wproj", "/WwiseDocument/@SchemaVersion"));
                Assert.Equal("56", p.Value(Events, "/WwiseDocument/@SchemaVersion"));
                // TestProject.Migrate puts the project file at index 0 ahead of the sorted work
                // units, so this order is what the migration received.
                Assert.Equal(new[] { p.ProjectFile, workUnit }, p.FilesToMigrateBefore);
                Assert.Empty(p.FilesToMigrateAfter);
                // Sorted ordinally before comparing; "…/Events/Default Work Unit.wwu" sorts before
                // "…/P.wproj" because 'E' comes before 'P'.
                Assert.Equal(new[] { workUnit, p.ProjectFile }, p.ModifiedFiles.OrderBy(f => f, StringComparer.Ordinal));
                Assert.Equal(1, p.Count("P.wproj", "/WwiseDocument/ProjectInfo/Project/MotionDeviceList"));
                // An XPath union, so the count is zero only if neither element remains anywhere in
                // the file.
                Assert.Equal(0, p.Count("P.wproj", "//DefaultOutputBus | //FeedbackDeviceList"));

                XmlDocument document = new XmlDocument();
                document.Load(workUnit);
                XmlAttributeCollection attributes = document.DocumentElement.Attributes;
                // The work unit was written without an ID, so one was added and placed between
                // Type and SchemaVersion.
                Assert.Equal(new[] { "Type", "ID", "SchemaVersion" }, attributes.Cast<XmlAttribute>().Select(a => a.Name));
                // An uppercase GUID inside braces.
                Assert.Matches("^{[0-9A-F]{8}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{12}}$", attributes["ID"].Value);
            }
        }

        [Fact]
        public void LowestVersionSkipsTheStepsAtOrBelowIt()
        {
            using (TestProject p = new TestProject(20))
            {
                // The lowest version is 21 although the file is at 20, so steps at or below 21 are
                // not run.
                Assert.True(p.Migrate(21));

                // No step starts from 20 any more, so the project stays there.
                Assert.Equal("20", p.Value("P.wproj", "/WwiseDocument/@SchemaVersion"));
                Assert.Equal(0, p.Count("P.wproj", "//FeedbackDeviceList | //MotionDeviceList"));
                // The first completed step carries "22" as its first token.
                Assert.Equal("22", p.Logged(MessageID.Message_Migration_StepCompleted)[0][0]);
            }
        }

        [Fact]
        public void ProjectFileThatIsNotAProjectOrIsMissingIsRefused()
        {
            using (TestProject p = new TestProject(55))
            {
                // Overwrites P.wproj at the same version, but with a document Type of WorkUnit.
                p.Add("P.wproj", "<Events/>", 55, "WorkUnit");
                string before = File.ReadAllText(p.ProjectFile);

                Assert.False(p.Migrate());

                Assert.Equal("Invalid document type for project file", p.Error);
                // On refusal the deleted-files list comes back null, and the project file's text
                // is left as it was.
                Assert.Null(p.DeletedFiles);
                Assert.Equal(before, File.ReadAllText(p.ProjectFile));
                // The constructor itself throws when the project file does not exist.
                Assert.Throws<FileNotFoundException>(() => new ProjectMigration(p.FullPath("Missing.wproj"), new List<string>()));
            }
        }

        [Fact]
        public void FailingStepStopsTheChain()
        {
            using (TestProject p = new TestProject(24))
            {
                // The root content is an unclosed element, so the step that reaches this file
                // cannot read it.
                string workUnit = p.Add("Actor-Mixer Hierarchy/Default Work Unit.wwu", "<AudioObjects>", 25);

                Assert.False(p.Migrate());

                Assert.Contains("AudioObjects", p.Error);
                // Only the step to 25 completes, and the project file is not saved.
                Assert.Equal(new[] { "25" }, p.Logged(MessageID.Message_Migration_StepCompleted).Select(t => t[0]));
                Assert.False(p.Saved);
                Assert.Contains("SchemaVersion='25'", File.ReadAllText(workUnit));
            }
        }

        /// <summary>
        /// A caller's own kind of migration: it has no project file to read or to place work units by.
        /// </summary>
        class WorkUnitMigration : Migration
        {
            /// <summary>
            /// Forwards only to the base constructor and adds nothing of its own.
            /// </summary>
            public WorkUnitMigration(string in_initiatingFile, List<string> in_filesToMigrate) : base(in_initiatingFile, in_filesToMigrate) { }
        }

        [Fact]
        public void MigrationThatIsNotAProjectMigrationSkipsWhatNeedsTheProject()
        {
            using (TestProject p = new TestProject(20))
            {
                // Added in ordinal order, "Game…" before "Master…", so the list compares equal to
                // the sorted ModifiedFiles.
                List<string> workUnits = new List<string> { p.Add("Game Parameters/Default Work Unit.wwu", "<GameParameters/>"), p.Add("Master-Mixer Hierarchy/Default Work Unit.wwu", "<Busses/>") };

                using (WorkUnitMigration migration = new WorkUnitMigration(p.ProjectFile, workUnits))
                {
                    // The error text is used as the assertion message if the migration fails.
                    Assert.True(migration.Migrate(20, out List<string> deleted, out string error), error);
                    Assert.Empty(migration.FilesToMigrate);
                    Assert.Equal(workUnits, migration.ModifiedFiles.OrderBy(f => f, StringComparer.Ordinal));
                }
            }
        }

        [Fact]
        public void DocumentChangedAgainAfterASaveIsSavedAgain()
        {
            using (TestProject p = new TestProject(56))
            {
                // No public path changes a document once it is saved, so the document is used directly.
                WwiseDocument document = new WwiseDocument(p.ProjectFile);
                document.XmlDocument.DocumentElement.SetAttribute("Name", "First");
                document.Save();
                document.XmlDocument.DocumentElement.SetAttribute("Name", "Second");
                document.Save();

                Assert.Equal("Second", p.Value("P.wproj", "/WwiseDocument/@Name"));
            }
        }

        [Fact]
        public void SaveWritesOnlyModifiedDocumentsAndNothingWhenOneIsReadOnly()
        {
            using (TestProject p = new TestProject(55))
            {
                // A work unit already at 56 must come out of the save byte for byte unchanged.
                string current = p.Add(Events, "<Events/>", 56);
                string currentText = File.ReadAllText(current);

                Assert.True(p.Migrate());

                Assert.True(p.Saved);
                Assert.Equal(currentText, File.ReadAllText(current));
                // Carriage returns are stripped so the newline-and-tab indentation check holds on
                // any platform.
                Assert.Contains("\n\t<ProjectInfo>\n\t\t<Project", File.ReadAllText(p.ProjectFile).Replace("\r", ""));
            }

            using (TestProject p = new TestProject(55))
            {
                string workUnit = p.Add(Events, "<Events/>");
                string projectText = File.ReadAllText(p.ProjectFile);
                // Dispose resets attributes to Normal before it deletes the folder.
                File.SetAttributes(workUnit, FileAttributes.ReadOnly);

                Assert.True(p.Migrate());

                // The migration still succeeds, but Save reports false and the project file keeps
                // its text.
                Assert.False(p.Saved);
                Assert.Equal(projectText, File.ReadAllText(p.ProjectFile));
            }
        }

        [Fact]
        public void LoggerReportsEachStepAndTheNodeOfAnError()
        {
            using (TestProject p = new TestProject(47))
            {
                p.Add(Events, "<Events/>");

                Assert.True(p.Migrate());

                // Enumerable.Range(48, 9) yields 48 through 56, one completed step per version
                // after 47.
                Assert.Equal(Enumerable.Range(48, 9).Select(v => v.ToString()), p.Logged(MessageID.Message_Migration_StepCompleted).Select(t => t[0]));
                Assert.Single(p.Logged(MessageID.Message_Migration_LFERemoved));
                int lfeRemoved = p.Messages.FindIndex(m => m.ID == (int)MessageID.Message_Migration_LFERemoved);
                // The message logged just before the LFE removal carries "48" as its first token.
                Assert.Equal("48", p.Messages[lfeRemoved - 1].Tokens[0].Value);
            }

            LogMessage logged = null;
            // Subscribed directly, because TestProject only listens while its Migrate runs.
            Logger.NewMessageHandler handler = in_message => logged = in_message;
            Logger.NewMessageEvent += handler;
            try
            {
                XPathNavigator node = new XPathDocument(new StringReader("<Sound ID='{S}'/>")).CreateNavigator().SelectSingleNode("Sound");
                Logger.LogError(MessageID.Message_Migration_RTPCLost, node, "text", node);
            }
            finally
            {
                // The logger is static, so the handler is removed in every case to keep it from
                // receiving later tests' messages.
                Logger.NewMessageEvent -= handler;
            }

            Assert.Equal((int)MessageID.Message_Migration_RTPCLost, logged.ID);
            Assert.Equal(new[] { LogToken.TokenType.String, LogToken.TokenType.Object, LogToken.TokenType.XMLCode }, logged.Tokens.Select(t => t.Type));
            // The XMLCode token holds the node re-serialized with double quotes, not the
            // single-quoted source text.
            Assert.Equal(new[] { "text", "{S}", "<Sound ID=\"{S}\" />" }, logged.Tokens.Select(t => t.Value));
        }
    }
}

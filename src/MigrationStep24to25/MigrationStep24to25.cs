/*
 * For a project migration, replaces the project document's FeedbackDeviceList with an empty
 * MotionDeviceList, then lets the base bump the versions. The replacement happens whenever the
 * list exists, whatever the project's schema version.
 */
using System.Xml.XPath;

namespace MigrationLib.MigrationStep24to25
{
    /// <summary>
    /// * Added new element <MotionDeviceList></MotionDeviceList> under //ProjectInfo/project
    /// * Removed element <FeedbackDeviceList></FeedbackDeviceList> under //ProjectInfo/project
    /// </summary>
    class MigrationStep24to25 : MigrationStep
    {
        static MigrationStep24to25()
        {
        }

        #region Constructor
        internal MigrationStep24to25(Migration in_migration)
            : base(in_migration)
        {
        }
        #endregion

        internal override int TargetSchemaVersion { get { return 25; } }

        internal override bool Migrate()
        {
            ProjectMigration projectMigration = this.Migration as ProjectMigration;
            if (projectMigration == null)
                return base.Migrate();
            WwiseDocument projectDocument = projectMigration.GetDocument(projectMigration.ProjectFileFullPath);

            XPathNavigator FeedBackListNode = projectDocument.XmlDocument.CreateNavigator().SelectSingleNode(XPathExpressionsCache.Get["/WwiseDocument/ProjectInfo/Project/FeedbackDeviceList"]);
            if (FeedBackListNode != null)
            {
                FeedBackListNode.DeleteSelf();
                // DeleteSelf leaves the navigator on the removed node's parent. MotionDeviceList
                // is therefore appended as the last child of Project, not in the old list's
                // position.
                FeedBackListNode.AppendChild("<MotionDeviceList/>");
            }

            return base.Migrate();
        }
    }
}

using System;

namespace SoftwareUpdater
{
    /// <summary>
    /// Contains nodes used to read and write settings in the xml content file
    /// </summary>
    public static class ContentFileNodes
    {
        /// <summary>
        /// Name of the content file that lists the files to manage.
        /// </summary>
        internal const string FileName = "content.xml";

        internal const string Name = "name";

        /// <summary>
        /// root node for content
        /// </summary>
        internal const string Content = "content";

        /// <summary>
        /// node containing parameters for simple files to manage
        /// </summary>
        internal const string File = "file";

        /// <summary>
        /// node containing parameters for Archive files to manage
        /// </summary>
        internal const string ArchiveFile = "archivefile";

        /// <summary>
        /// attribute specifying if supervisor console should perform extract archive duty
        /// </summary>
        internal const string AttributeExtract = "Extract";

        /// <summary>
        /// attribute specifying if supervisor console should perform delete file duty
        /// </summary>
        internal const string AttributeDelete = "Delete";

        /// <summary>
        /// node containing the directory where the file should be copied
        /// </summary>
        internal const string TargetDir = "targetDir";

        /// <summary>
        /// node containing the version of partner catalog structure
        /// </summary>
        internal const string PartnerCatalogStructVersion = "partnerCatalogStructVersion";

        /// <summary>
        /// node containing the version of partner catalog data
        /// </summary>
        internal const string PartnerCatalogDataVersion = "partnerCatalogDataVersion";
    }

    /// <summary>
    /// Contains nodes used to read and write settings in the version file
    /// </summary>
    internal static class VersionFileNodes
    {
        /// <summary>
        /// root node for file upgrade
        /// </summary>
        internal const string FileUpgradeList = "fileUpgradeList";

        /// <summary>
        /// node containing the patch version
        /// </summary>
        internal const string PatchVersion = "patchVersion";

        /// <summary>
        /// node containing the number version
        /// </summary>
        internal const string NumVersion = "numVers";

        /// <summary>
        /// node containing the archive file
        /// </summary>
        internal const string ArchiveFile = "archiveFile";

        /// <summary>
        /// node containing the release note file
        /// </summary>
        internal const string ReleaseNoteFile = "releaseNoteFile";

        /// <summary>
        /// node containing true if the patch is a commercial patch, false otherwise
        /// </summary>
        internal const string IsCommercialPatch = "isCommercialPatch";

        /// <summary>
        /// node containing the patch level
        /// </summary>
        internal const string PatchLevel = "patchLevel";

        /// <summary>
        /// root node for major upgrade
        /// </summary>
        internal const string MajorUpgradeList = "majorUpgradeList";

        /// <summary>
        /// node containing the setup file
        /// </summary>
        internal const string SetupFile = "setupFile";

        /// <summary>
        /// node containing the version
        /// </summary>
        internal const string Version = "numVers";
    }
}

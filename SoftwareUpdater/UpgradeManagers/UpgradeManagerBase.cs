/*
 * Base class for upgrade managers: the constructor stores the reading folder, version file name,
 * company and product, and each subclass supplies Run. It also offers a temporary extract folder
 * whose path is chosen lazily, created on demand and removed later, plus helpers that record
 * version strings through an app-versions object by calling Read, setting one property, then
 * Write.
 */
using System;
using System.IO;
using SoftwareUpdater.Logging;
using SoftwareUpgrade.Models;

namespace SoftwareUpdater.UpgradeManagers
{
    public abstract class UpgradeManagerBase
    {
        protected string readingFolderPath;
        protected string extractFolderPath;
        protected string versionFileName;
        protected string companyName;
        protected string productName;

        public abstract int Run();

        public UpgradeManagerBase(string readingFolder, string versionFileName, string companyName, string product)
        {
            readingFolderPath = readingFolder;
            this.versionFileName = versionFileName;
            this.companyName = companyName;
            this.productName = product;
        }

        protected void CreateTemporaryExtractFolder()
        {
            // The random path is picked only once and then reused, so later calls create and
            // delete the same folder, for example "<temp>\abcd1234.xyz_ExtractZip".
            if (string.IsNullOrEmpty(extractFolderPath))
                extractFolderPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + "_ExtractZip");

            if (!Directory.Exists(extractFolderPath))
                Directory.CreateDirectory(extractFolderPath);
        }

        protected void DeleteTemporaryExtractFolder()
        {
            // Does nothing if no folder was ever created, so it can be called unconditionally
            // during cleanup.
            if (!string.IsNullOrEmpty(extractFolderPath) && Directory.Exists(extractFolderPath))
            {
                try
                {
                    Directory.Delete(extractFolderPath, true);
                }
                catch (Exception ex)
                {
                    // A failed delete is only logged as a warning, so cleanup never stops the
                    // caller.
                    SupdtLogger.FileLogger.Warn(string.Format("An error occured while deleting temporary extract folder {0}.\r\nException raised: {1}", extractFolderPath, ex.Message));
                }
            }
        }
        
        public void UpdateApplicationVersion(string version, bool isUserPatch)
        {
            // A user patch records its version in UserAppVersions; any other patch uses
            // ProgramAppVersions.
            BaseAppVersions appVersions = null;
            if (isUserPatch)
                appVersions = new UserAppVersions(companyName, productName);
            else
                appVersions = new ProgramAppVersions(companyName, productName);

            // Keep this order: load the stored values, change the single property, then save.
            appVersions.Read();
            appVersions.ExtendedApplicationVersion = version;
            appVersions.Write();
        }
        
        public void UpdateBusinessPatchVersion(string version)
        {
            // The business patch version always goes to ProgramAppVersions, whatever kind of patch
            // is running.
            ProgramAppVersions programAppVersions = new ProgramAppVersions(companyName, productName);
            programAppVersions.Read();
            programAppVersions.ExtentedBusinessPatchVersion = version;
            programAppVersions.Write();
        }

    }
}

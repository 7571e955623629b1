/*
 * Holds the settings Program parsed from the command line and, when asked, runs one of two upgrade
 * managers inside the WinForms message loop, then ends that loop. Program builds it, sets
 * RootInstallPath, passes it to Application.Run, and later calls LaunchUpgrade with the chosen
 * mode. The manager's Run result becomes the process exit code, or -1 if the manager throws.
 */
#region Using Directives
using System;
using System.IO;
using System.Windows.Forms;
using Ionic.Zip;
using SoftwareUpdater.Enums;
using SoftwareUpdater.Logging;
using SoftwareUpdater.UpgradeManagers;
#endregion

namespace SoftwareUpdater
{
    internal class CustomAppContext:ApplicationContext
    {
        #region Attributes

        /// <summary>
        /// Passed as the first argument to either manager; FileUpgradeManager reads its version
        /// file and patch archives from this folder.
        /// </summary>
        private readonly string extractFolderPath;

        private readonly string productName;

        private readonly string companyName;

        private readonly string productVersion;
        
        /// <summary>
        /// These version strings are parsed only in Files mode, by FileUpgradeManager, which throws
        /// ArgumentException on a malformed one; LaunchUpgrade catches that.
        /// </summary>
        private readonly string userPatchVersion;

        private readonly string businessPatchVersion;

        /// <summary>
        /// When true, FileUpgradeManager applies only commercial patches and shows no notification
        /// forms.
        /// </summary>
        private readonly bool businessPatchOnly;

        /// <summary>
        /// The constructor does not set this, so it must be assigned before LaunchUpgrade(Files),
        /// the only place it is read; Program sets it from argument 2.
        /// </summary>
        private string rootInstallPath;

        private readonly string versionFileName;

        /// <summary>
        /// Used only in Version mode.
        /// </summary>
        private readonly bool isAsyncMode;
	    #endregion
	
	    #region Properties

        public string RootInstallPath
        {
            get { return rootInstallPath;}
            set { rootInstallPath = value;}
        }

        #endregion

        #region Constructors

        internal CustomAppContext(string extractFolderPath, string productName, string companyName, string productVersion,
                                  string userPatchVersion, string businessPatchVersion, bool businessPatchOnly,
                                  string versionFileName, bool isAsyncMode)
        {
            this.extractFolderPath = extractFolderPath;
            this.productName = productName;
            this.companyName = companyName;
            this.productVersion = productVersion;
            this.userPatchVersion = userPatchVersion;
            this.businessPatchVersion = businessPatchVersion;
            this.businessPatchOnly = businessPatchOnly;
            this.versionFileName = versionFileName;
            this.isAsyncMode = isAsyncMode;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Exceptions from building or running a manager are logged with their base message and
        /// swallowed, so the message loop still ends.
        /// </summary>
        internal void LaunchUpgrade(UpgradeModes updateMode)
        {
            // -1 remains the exit code if the manager throws or updateMode matches neither case.
            int returnCode = -1;

            switch (updateMode)
            {
                case UpgradeModes.Files:
                    try
                    {
                        SupdtLogger.FileLogger.Info("File Upgrade : running fileupgradeManager");
                        var updFileManager = new FileUpgradeManager(extractFolderPath, productName, companyName, productVersion,
                                                                    userPatchVersion, businessPatchVersion, businessPatchOnly, rootInstallPath, versionFileName);

                        // Run gives 0 when patches were applied or none were due, and -1 when the
                        // version file is missing or installation failed.
                        returnCode = updFileManager.Run();
                    }
                    catch (Exception exception)
                    {
                        SupdtLogger.FileLogger.Error("An error occured while executing file upgrades");
                        SupdtLogger.FileLogger.Error(exception.GetBaseException().Message);
                    }
                    break;

                case UpgradeModes.Version:
                    try
                    {
                        SupdtLogger.FileLogger.Info("Version Setup Upgrade : running versionUpgradeManager");
                        var updVerManager = new VersionUpgradeManager(extractFolderPath, versionFileName, companyName, productName, isAsyncMode);

                        returnCode = updVerManager.Run();
                    }
                    catch (Exception exception)
                    {
                        SupdtLogger.FileLogger.Error("An error occured while executing version upgrades");
                        SupdtLogger.FileLogger.Error(exception.GetBaseException().Message);
                    }
                    break;


            }
            // Set before ExitThread so the value is in place when Application.Run returns and the
            // process ends.
            Environment.ExitCode = returnCode;
            // Ends the message loop Application.Run started on this context, so the updater
            // terminates after one upgrade.
            ExitThread();
        }

        /// <summary>
        /// Ends the loop without changing Environment.ExitCode.
        /// </summary>
        internal void Exit()
        {
            ExitThread();
        }

        #endregion
    }
}

/*
 * Checks the configured update sources for a newer application setup or for patch files, records
 * what it found in persisted per-user and per-program version stores, then downloads the needed
 * files and starts SoftwareUpdater.exe to install them. CheckVersion is the entry point for
 * detection: it serializes checks with a mutex, runs CheckVersionsOnServer over the sources in
 * order, and turns the result into availability flags. Those flags are not held in memory; each
 * property reads or writes a detection date in a store, so they survive restarts and are shared by
 * every instance. UpdateSoftware must follow a check on the same instance, because it relies on
 * the downloader, upgrade lists and extended versions that the check fills in. It asks the user
 * unless in silent mode, stages the files in a temporary folder, moves them to the download folder
 * and launches the updater, either detached or waiting for its exit code.
 */
namespace SoftwareUpgrade.BusinessObject.Versionning
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Windows.Forms;
    using ValneTia;
    using ValneTia.Networking;
    using SoftwareUpgrade.BusinessObject.Enums;
    using SoftwareUpgrade.BusinessObject.Logging;
    using SoftwareUpgrade.BusinessObject.Upgrade;
    using SoftwareUpgrade.GraphicalObject.FrmDlg;
    using SoftwareUpgrade.Models;

    /// <summary>
    /// Holds the state of one check-then-install cycle: CheckVersionsOnServer fills the source, the
    /// downloader, the upgrade lists and the extended versions, and UpdateSoftware and the download
    /// and launch helpers read them later, so both calls must go through the same instance.
    /// </summary>
    internal class BoVersionningMgr : IDisposable
    {
        #region Public members
        /// <summary>
        /// Newest upgrade on the source that answered: the minor upgrade of LastMajorUpgrade with
        /// the highest VersionEnd, or LastMajorUpgrade itself when it has no minor upgrades.
        /// GetUpgradeList uses it as the end of the upgrade chain.
        /// </summary>
        public BoVersionningUpgradeBase LastUpgrade { get; private set; }

        /// <summary>
        /// Major upgrade with the highest Version among those parsed from the source's versions
        /// file; null when none was parsed or no check has got that far.
        /// </summary>
        public BoMajorUpgrade LastMajorUpgrade { get; private set; }

        public BoFileUpgrade LastFileUpgrade { get; private set; }

        /// <summary>
        /// True while a setup upgrade is recorded as detected. The value is the
        /// LastUpdateDetectedOn date in UserAppVersions, so every get and every set reads the store
        /// again rather than using a cached value.
        /// </summary>
        public bool NewSoftwareVersionAvailable
        {
            get
            {
                lock (_availabilityLock)
                {
                    UserAppVersions userAppVersions = new UserAppVersions(_paramsMgr.GetCompanyName(), _paramsMgr.GetProductName());
                    userAppVersions.Read();
                    SupgdLogger.FileLogger.Info("NewSoftwareVersionAvailable { get }");
                    // True for an empty or unparseable stored date as well as for a real detection
                    // date; only a stored MinValue gives false.
                    return IsNewVersionAvailable(userAppVersions.LastUpdateDetectedOn);
                }
            }

            // Writes only when the stored string actually changes, so repeated true results keep
            // the first detection date instead of moving it forward.
            set
            {
                lock (_availabilityLock)
                {
                    UserAppVersions userAppVersions = new UserAppVersions(_paramsMgr.GetCompanyName(), _paramsMgr.GetProductName());
                    userAppVersions.Read();
                    SupgdLogger.FileLogger.Info("NewSoftwareVersionAvailable { set }, value = " + value.ToString());
                    // For true, a stored MinValue is replaced by the current time and any other
                    // value is kept; for false, the result is always MinValue.
                    string updateDetectionDate = SetUpdateDetectionDate(value, userAppVersions.LastUpdateDetectedOn);

                    // Example: setting true when a real date from an earlier check is already
                    // stored returns that same date, so nothing is written and the first detection
                    // time is preserved.
                    if (updateDetectionDate.Equals(userAppVersions.LastUpdateDetectedOn, StringComparison.InvariantCultureIgnoreCase))
                    {
                        SupgdLogger.FileLogger.Info("NewSoftwareVersionAvailable don't change");
                        return;
                    }

                    SupgdLogger.FileLogger.Info(string.Format("NewSoftwareVersionAvailable new date = {0})", updateDetectionDate));
                    userAppVersions.LastUpdateDetectedOn = updateDetectionDate;
                    userAppVersions.Write();
                }
            }
        }

        /// <summary>
        /// Static, so one lock guards the version stores for every instance in the process. Monitor
        /// locks are reentrant, which lets NewFileUpgradeAvailable call the other getters while
        /// already holding it.
        /// </summary>
        private static readonly object _availabilityLock = new object();

        /// <summary>
        /// Combines the three patch flags. The program and user flags both come from
        /// UserAppVersions.LastFileUpgradeDetectedOn, the business flag from ProgramAppVersions.
        /// </summary>
        public bool NewFileUpgradeAvailable
        {
            get
            {
                lock (_availabilityLock)
                {
                    // Each getter reads its store again, so this property costs up to three store
                    // reads.
                    return AppFileUpgradeAvailable || UserFileUpgradeAvailable || BusinessFileUpgradeAvailable;
                }
            }          
        }

        /// <summary>
        /// Program-level patch flag. It reads and writes UserAppVersions.LastFileUpgradeDetectedOn,
        /// the same stored date as UserFileUpgradeAvailable, so setting either one changes what
        /// both return.
        /// </summary>
        public bool AppFileUpgradeAvailable
        {
            get
            {
                lock (_availabilityLock)
                {
                    UserAppVersions userAppVersions = new UserAppVersions(_paramsMgr.GetCompanyName(), _paramsMgr.GetProductName());
                    userAppVersions.Read();
                    SupgdLogger.FileLogger.Info("AppFileUpgradeAvailable { get }");

                    return IsNewVersionAvailable(userAppVersions.LastFileUpgradeDetectedOn);
                }
            }

            set
            {
                lock (_availabilityLock)
                {
                    UserAppVersions userAppVersions = new UserAppVersions(_paramsMgr.GetCompanyName(), _paramsMgr.GetProductName());
                    userAppVersions.Read();
                    SupgdLogger.FileLogger.Info("AppFileUpgradeAvailable { set }, value = " + value.ToString());
                    string updateDetectionDate = SetUpdateDetectionDate(value, userAppVersions.LastFileUpgradeDetectedOn);

                    if (updateDetectionDate.Equals(userAppVersions.LastFileUpgradeDetectedOn, StringComparison.InvariantCultureIgnoreCase))
                    {
                        SupgdLogger.FileLogger.Info("AppFileUpgradeAvailable don't change");
                        return;
                    }

                    SupgdLogger.FileLogger.Info(string.Format("AppFileUpgradeAvailable new date = {0})", updateDetectionDate));
                    userAppVersions.LastFileUpgradeDetectedOn = updateDetectionDate;
                    userAppVersions.Write();
                }
            }
        }

        /// <summary>
        /// User-level patch flag. It uses the same stored field as AppFileUpgradeAvailable and
        /// follows the same get and set rules.
        /// </summary>
        public bool UserFileUpgradeAvailable
        {
            get
            {
                lock (_availabilityLock)
                {
                    UserAppVersions userAppVersions = new UserAppVersions(_paramsMgr.GetCompanyName(), _paramsMgr.GetProductName());
                    userAppVersions.Read();
                    SupgdLogger.FileLogger.Info("UserFileUpgradeAvailable { get }");

                    return IsNewVersionAvailable(userAppVersions.LastFileUpgradeDetectedOn);
                }

            }

            set
            {
                lock (_availabilityLock)
                {
                    UserAppVersions userAppVersions = new UserAppVersions(_paramsMgr.GetCompanyName(), _paramsMgr.GetProductName());
                    userAppVersions.Read();
                    SupgdLogger.FileLogger.Info("UserFileUpgradeAvailable { set }, value = " + value.ToString());
                    string updateDetectionDate = SetUpdateDetectionDate(value, userAppVersions.LastFileUpgradeDetectedOn);

                    if (updateDetectionDate.Equals(userAppVersions.LastFileUpgradeDetectedOn, StringComparison.InvariantCultureIgnoreCase))
                    {
                        SupgdLogger.FileLogger.Info("UserFileUpgradeAvailable don't change");
                        return;
                    }

                    SupgdLogger.FileLogger.Info(string.Format("UserFileUpgradeAvailable new date = {0})", updateDetectionDate));
                    userAppVersions.LastFileUpgradeDetectedOn = updateDetectionDate;
                    userAppVersions.Write();
                }
            }
        }

        /// <summary>
        /// Commercial patch flag. Unlike the other patch flags it is kept in ProgramAppVersions, as
        /// LastBusinessUpgradeDetectedOn.
        /// </summary>
        public bool BusinessFileUpgradeAvailable
        {            
            get
            {
                lock (_availabilityLock)
                {
                    ProgramAppVersions programAppVersions = new ProgramAppVersions(_paramsMgr.GetCompanyName(), _paramsMgr.GetProductName());
                    programAppVersions.Read();
                    SupgdLogger.FileLogger.Info("BusinessFileUpgradeAvailable { get }");

                    return IsNewVersionAvailable(programAppVersions.LastBusinessUpgradeDetectedOn);
                }
            }

            set
            {
                lock (_availabilityLock)
                {
                    ProgramAppVersions programAppVersions = new ProgramAppVersions(_paramsMgr.GetCompanyName(), _paramsMgr.GetProductName());
                    programAppVersions.Read();
                    SupgdLogger.FileLogger.Info("BusinessFileUpgradeAvailable { set }, value = " + value.ToString());
                    string updateDetectionDate = SetUpdateDetectionDate(value, programAppVersions.LastBusinessUpgradeDetectedOn);

                    if (updateDetectionDate.Equals(programAppVersions.LastBusinessUpgradeDetectedOn, StringComparison.InvariantCultureIgnoreCase))
                    {
                        SupgdLogger.FileLogger.Info("BusinessFileUpgradeAvailable don't change");
                        return;
                    }

                    SupgdLogger.FileLogger.Info(string.Format("BusinessFileUpgradeAvailable new date = {0})", updateDetectionDate));
                    programAppVersions.LastBusinessUpgradeDetectedOn = updateDetectionDate;
                    programAppVersions.Write();
                }
            }
        }

        /// <summary>
        /// Exception recorded by the last check or install. CheckVersion resets it before a check
        /// and clears it again when the result is reduced to Stat_version_is_up_to_date.
        /// </summary>
        public Exception LastException { get; private set; }

        /// <summary>
        /// Extended versions built by CheckVersionsOnServer from the version stores. They are
        /// passed to the file upgrade parser and, as text, to SoftwareUpdater.exe, and stay null
        /// until a check has reached that point.
        /// </summary>
        public BoExtendedAppVersion ExtendedAppVersion
        {
            get { return extendedApplicationVersion; }
            set { extendedApplicationVersion = value; }
        }

        public BoExtendedAppVersion ExtendedUserpatchVersion
        {
            get { return extendedUserpatchVersion; }
            set { extendedUserpatchVersion = value; }
        }

        public BoExtendedAppVersion ExtendedBusinesspatchVersion
        {
            get { return extendedBusinesspatchVersion; }
            set { extendedBusinesspatchVersion = value; }
        }

        /// <summary>
        /// Returns the list field itself, not a copy. Each check that finds no setup upgrade on the
        /// source that answered replaces it.
        /// </summary>
        public List<BoFileUpgrade> FileUpgradeList
        {
            get { return _listFileUpgrade; }
        }
        #endregion

        /// <summary>
        /// Used to grant access on each file moved into the download folder.
        /// </summary>
        private ITBservice ITBSvc = new ITBservice();

        /// <summary>
        /// Source of every name, path, mode and site list used here; it is only stored by the
        /// constructor.
        /// </summary>
        private BoVersionningParamsMgr _paramsMgr;

        #region Private members
        /// <summary>
        /// These subfolder names appear under the temp folder, under DownloadFolder, and again in
        /// the download path passed to the updater, so every use has to agree on them.
        /// </summary>
        private const string PATCHS_DOWNLOAD_FOLDER = "FileUpgrades";
        private const string SETUP_DOWNLOAD_FOLDER = "Setup";

        /// <summary>
        /// Source registered by the last successful ConnectToServer; the loader and the downloader
        /// both work against it.
        /// </summary>
        private IVersionningDataWebSite _webSite;
        private Version _runningVersion;
        private List<string> _listServerUrl = new List<string>();
        private List<BoMajorUpgrade> _listMajorUpgrade = new List<BoMajorUpgrade>();
        private List<BoFileUpgrade> _listFileUpgrade = new List<BoFileUpgrade>();
        /// <summary>
        /// Set by GetUpgradeList and read by GetUpdateCriticityLevel and GetUpdateSize.
        /// </summary>
        private List<BoVersionningUpgradeBase> _listUpgradeNeeded;

        /// <summary>
        /// Loads and parses the versions file and later writes it into the staging folders, so the
        /// data written there is the data this check parsed.
        /// </summary>
        private BoVersionningDataLoader _versionningDataLoader;
        /// <summary>
        /// Built by ConnectToServer for the registered source and disposed in Dispose.
        /// </summary>
        private BoVersionningFilesDownloader _webFilesDownloader;

        /// <summary>
        /// Status of the check in progress or just finished: set to no-error when a check acquires
        /// the mutex and to the final result just before release.
        /// </summary>
        private UpdateStatusCode _asyncStatus;

        private BoExtendedAppVersion extendedApplicationVersion = null;
        private BoExtendedAppVersion extendedUserpatchVersion = null;
        private BoExtendedAppVersion extendedBusinesspatchVersion = null;

        /// <summary>
        /// Unnamed, so it serializes checks only inside this process. A Mutex belongs to the thread
        /// that acquired it, which is why CheckVersion releases it in a finally on that same
        /// thread.
        /// </summary>
        private Mutex _checkVersionSyncMutex;
        #endregion Private members

        /// <summary>
        /// Only stores the parameters and creates the loader and the mutex; no source is contacted
        /// until CheckVersion.
        /// </summary>
        public BoVersionningMgr(BoVersionningParamsMgr versionningParamsMgr)
        {
            _paramsMgr = versionningParamsMgr;
            _versionningDataLoader  = new BoVersionningDataLoader();
            _checkVersionSyncMutex = new Mutex(false);
        }

        #region Private helpers
        /// <summary>
        /// Establishes an HTTP session with the server defined in the WebSite
        /// object and, if successful, registers the WebSite
        /// object with this object as the current version server.
        /// If the server is unreachable, an exception is thrown.
        /// </summary>
        /// <param name="WebSite">application update</param>
        private bool ConnectToServerUrl(IVersionningDataWebSite WebSite)
        {
            bool result = false;
            try
            {              
                // The probe uses the interactive timeout and no impersonation and only checks that
                // the versions file name can be reached; its content is loaded later by the data
                // loader.
                using (HttpDownloader testHttp = new HttpDownloader(WebSite.Url, WebSite.Login, WebSite.Password, impersonated: false, timeout: Constants.InteractiveDownloadTimout))
                {
                    //throws exception if the File is not found
                    testHttp.IsResourceAccessible(_paramsMgr.GetVersionFileName());                         
                }

                // registration
                _webSite = WebSite;
                result = true;
            }
            catch (WebException ex)
            {
                // Any failure other than an HTTP 404 on the versions file, such as a timeout, a
                // name lookup error, a 401 or a 500, or a missing response, is logged and becomes
                // Err_unable_to_connect_to_server, so the caller moves on to the next source.
                if (ex.Status != WebExceptionStatus.ProtocolError 
                    || ex.Response == null 
                    || ((HttpWebResponse)ex.Response).StatusCode != HttpStatusCode.NotFound)
                {

                SupgdLogger.FileLogger.Warn("Unable to connect to url=" + WebSite.Url + ".\r\nException raised: " + ITBservice.GetExceptionFullMessage(ex));
                throw new BoVersionningException(UpdateStatusCode.Err_unable_to_connect_to_server, ex);
            }
                else
                {
                     // Versions.xml is missing we resister the url & do nothing !
                    _webSite = WebSite;
                    result = true;
                }
                
            }

            // Failures that are not a WebException are not caught here; they reach the per-source
            // catch in CheckVersionsOnServer.
            return result;
        }

        /// <summary>
        /// Registers a source and builds a downloader for it. A web source goes through the HTTP
        /// probe; a replication folder counts as reachable only if the directory exists. A false
        /// result leaves the previous _webSite and downloader in place so the caller can try the
        /// next source.
        /// </summary>
        private bool ConnectToServer(IVersionningDataWebSite webSite)
        {
            bool result = false;
            if (webSite.IsAWebSite)
            {
                result = ConnectToServerUrl(webSite); 
            }
            else
            {
                // No files are checked at this point; a folder that exists but has no versions
                // file is still registered.
                result = Directory.Exists(webSite.ReplicationFolderPath);
                if (result)
                {
                    // registration
                    _webSite = webSite;
                }
            }

            if (result)
            {
                // Each successful connection gets a new downloader bound to the source just
                // registered.
                _webFilesDownloader = new BoVersionningFilesDownloader(_webSite);
            }

            return result;

        }

        /// <summary>
        /// Check if version available on the server is newer
        /// that actual software's Version.
        /// </summary>
        public UpdateStatusCode CheckVersion()
        {
            UpdateStatusCode result = UpdateStatusCode.Stat_no_error;

            try
            {

                // Waiting number of milliseconds in order to acquire the lock.
                int defaultWaitingNumberOfLockMilliseconds = 30000;

                // Waits at most 30 seconds for a check running on another thread; when the wait
                // times out, no check is made and Err_checking_versions_on_server is returned. An
                // exception from WaitOne, such as AbandonedMutexException, is caught by the outer
                // handlers.
                if (_checkVersionSyncMutex.WaitOne(defaultWaitingNumberOfLockMilliseconds))
                {
                    // Cleared first, so the finally block can tell a clean run from a failed one
                    // by LastException alone.
                    _asyncStatus = UpdateStatusCode.Stat_no_error;
                    LastException = null;

                    try
                    {
                        result = CheckVersionsOnServer(_paramsMgr.GetProductVersion(), _paramsMgr.VersionningWebSites);
                    }
                    catch (BoVersionningException ex)
                    {
                        // BoVersionningException carries its own status code; any other exception
                        // becomes a general error. Both are caught here so that the finally block
                        // still runs its flag logic and releases the mutex.
                        LastException = ex;
                        result = ex.StatusCode;
                    }
                    catch (Exception exception)
                    {
                        LastException = exception;
                        result = UpdateStatusCode.Err_General_Exception_Raised;
                    }
                    finally
                    {
                        // A versions file that failed to load is treated as nothing to install
                        // rather than as an error.
                        bool isMissingFile = (LastException != null) && ((LastException is BoVersionningException) && ((LastException as BoVersionningException).StatusCode == UpdateStatusCode.Err_load_XmlFile_load_error));
                        // Flags are written only after a run without an exception, so a failed
                        // check leaves the stored flags from the previous check unchanged.
                        if (LastException == null)
                        {
                            // This setter writes the detection date before the file flags are set.
                            // The up-to-date test below reads all flags back from storage, not from
                            // local variables.
                            NewSoftwareVersionAvailable = result == UpdateStatusCode.Stat_last_upgrade_found_on_server;
                            SupgdLogger.FileLogger.Info("status courant == " + Enum.GetName(typeof(UpdateStatusCode), result));
                            // File flags are raised only when patches were found. A setup upgrade,
                            // or a run that found nothing, goes to the else branch and clears all
                            // three.
                            if (result == UpdateStatusCode.Stat_last_file_upgrade_found_on_server)
                            {

                                // Each non-commercial patch raises the program or the user flag
                                // according to its PatchLevel, and each commercial patch raises
                                // the business flag. Example: one Program patch and one commercial
                                // patch set AppFileUpgradeAvailable and
                                // BusinessFileUpgradeAvailable.
                                foreach (BoFileUpgrade f in _listFileUpgrade)
                                {
                                    if (f.IsCommercialPatch == false)
                                    {
                                        if (f.PatchLevel == PatchLevels.Program)
                                        {
                                            AppFileUpgradeAvailable = true;
                                        }
                                        else
                                        {
                                            UserFileUpgradeAvailable = true;
                                        }
                                   }
                                   else
                                   {
                                       BusinessFileUpgradeAvailable = true;
                                   }
                               }
                                
                                // Clears a business flag left by an earlier check when this check
                                // found no commercial patch.
                                if (!_listFileUpgrade.Any(x => x.IsCommercialPatch))
                                {
                                    BusinessFileUpgradeAvailable = false;
                                }
                            }
                            else
                            {
                                AppFileUpgradeAvailable = false;
                                UserFileUpgradeAvailable = false;
                                BusinessFileUpgradeAvailable = false;
                            }
                        }
                        // Example: a run with no exception that found neither a setup nor patches
                        // has stored MinValue in every flag, so the getters return false and the
                        // result becomes Stat_version_is_up_to_date. A run with an exception keeps
                        // its error code unless it is the missing-file case.
                        if (isMissingFile || (LastException == null && !(NewSoftwareVersionAvailable || NewFileUpgradeAvailable)))
                        {
                            result = UpdateStatusCode.Stat_version_is_up_to_date;
                            LastException = null;
                        }
                        // Reached on every path that acquired the mutex, including exceptions
                        // thrown while the flags were being written.
                        _asyncStatus = result;
                        _checkVersionSyncMutex.ReleaseMutex();
                    }                    
                }
                else
                {
                    result = UpdateStatusCode.Err_checking_versions_on_server;
                }
            }
            catch (BoVersionningException ex)
            {
                // Handles failures outside the locked section, for example from WaitOne or from
                // the flag writes in the finally block.
                LastException = ex;
                result = ex.StatusCode;
            }
            catch (Exception exception)
            {
                LastException = exception;
                result = UpdateStatusCode.Err_General_Exception_Raised;
            }

            SupgdLogger.FileLogger.Info(" returns " + result.ToString());
            return result;
        }

        /// <summary>
        /// Runs the check synchronously on the calling thread; any background execution has to come
        /// from the caller.
        /// </summary>
        public void CheckVersionAsync()
        {
            CheckVersion();
        }

        /// <summary>
        /// Gets the last summaries file. Retrieves the date of the modification
        /// and calculates the remaining days before expiration.
        /// </summary>
        /// <returns>
        ///     Number of days before expiration.
        /// </returns>
        public int GetRemainingDaysBeforeExpiration(string lastUpdateValue)
        {
            // Stays 0 for an empty, unparseable or MinValue date. A date about 31 days old also
            // gives 0.
            int remainingDays = 0;

            try
            {
                DateTime updateDateAvailable;
                // Get the number of days remaining before the history expires

                if (!string.IsNullOrEmpty(lastUpdateValue)
                    && DateTime.TryParse(lastUpdateValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out updateDateAvailable)
                    && updateDateAvailable != DateTime.MinValue)
                {
                    // Expiry is 30 days after the given date, and the extra day counts the current
                    // day. Example: a date 10.5 days ago gives 30 − 10.5 + 1 = 20.5, truncated to
                    // 20; a date 40.5 days ago gives −9.5, truncated toward zero to −9.
                    remainingDays = (int)((updateDateAvailable.AddDays(30) - DateTime.Now).TotalDays + 1);
                }
            }
            catch (Exception ex)
            {
                SupgdLogger.FileLogger.Error("Error while trying to get remaining days before expiration: "
                            + ITBservice.GetExceptionFullMessage(ex));
            }

            SupgdLogger.FileLogger.Info("RemainingDays days before expiration: " + remainingDays);

            return remainingDays;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Update software in silent mode on the business rule.
        /// Business rule specify to user if he wants to upgrade or not or
        /// if he has to take the latest version.        
        /// </summary>
        public UpdateStatusCode UpdateSoftware(bool onUserDemand, bool manageErrors)
        {
            // Delegates with newStatusCode set to false, so an Abort answer gives
            // Stat_waiting_application_termination_to_launch_setup, and the updater's exit code is
            // discarded.
            bool newStatusCode = false;
            int dummyExitCode;
            return UpdateSoftware(onUserDemand, newStatusCode, out dummyExitCode);
        }


        /// <summary>
        /// Installs what the stored flags report, and a setup upgrade takes priority over patches.
        /// exitCode stays −1 unless the updater is run and awaited in launch mode. newStatusCode
        /// only changes the status returned when the user chooses Abort.
        /// </summary>
        public UpdateStatusCode UpdateSoftware(bool onUserDemand, bool newStatusCode, out int exitCode)
        {
            UpdateStatusCode result = UpdateStatusCode.Stat_no_error;
            LastException = null;
            exitCode = -1;


            // The flag comes from the store, so it reflects the last check of any instance, while
            // the downloads below use this instance's upgrade lists and downloader.
            SupgdLogger.FileLogger.Info("NewSoftwareVersionAvailable = " + NewSoftwareVersionAvailable.ToString());
            if (NewSoftwareVersionAvailable)
            {
                DialogResult frmUserResult = DialogResult.None;
                FrmVersionningInfo frmVersioningInfo = null;
                // The dialog receives this manager and the current downloader. Its answer picks
                // the branch below: OK installs, Abort reports that the application should stop,
                // and any other answer cancels.
                if (!_paramsMgr.IsSilentMode())
                {
                    //Dipslay application information and ask question to user about installing the new software version
                    frmVersioningInfo = new FrmVersionningInfo(_paramsMgr, this, _webFilesDownloader);
                    frmUserResult = frmVersioningInfo.ShowDialog();
                    frmVersioningInfo.Dispose();
                }

                // Silent mode skips the question and always installs.
                if ((_paramsMgr.IsSilentMode() || frmUserResult == DialogResult.OK))
                {
                    try
                    {
                        // A false result means an empty download folder setting, a failed download
                        // or a failed move; it is turned into Err_unable_to_download_setup_file
                        // below.
                        if (DownloadSetupFiles(_paramsMgr.DownloadFolder))
                        {
                            
                            // Launch mode runs the updater and waits for it. Otherwise the updater
                            // is started detached and the caller is told to exit so that the setup
                            // can run.
                            if (_paramsMgr.IsLaunchMode())
                            {
                                // Only exit code 0 maps to Stat_no_error; any other code is
                                // reported as a cancelled setup.
                                exitCode = RunSoftwareUpdaterAttachedProcess(UpdateType.Setup);
                                if (exitCode != 0)
                                {
                                    result = UpdateStatusCode.Stat_setup_installation_cancelled;
                                }
                                else
                                {
                                    result = UpdateStatusCode.Stat_no_error;
                                }
                            }
                            else
                            {
                                RunSoftwareUpdater(UpdateType.Setup);
                                result = UpdateStatusCode.Stat_waiting_application_termination_to_launch_setup;
                            }
                        }
                        else
                        {
                            SupgdLogger.FileLogger.Error("Error while trying to download the setup file.");
                            throw new BoVersionningException(UpdateStatusCode.Err_unable_to_download_setup_file);
                        }
                    }
                    catch (BoVersionningException ex)
                    {
                        // The message box appears only when a user is present; the exception is
                        // rethrown either way so the caller still gets its status code.
                        if (!_paramsMgr.IsSilentMode())
                        {
                            MessageBox.Show(ex.Message, "Software Upgrade", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        throw ex;
                    }
                    catch (Exception ex)
                    {
                        // Unexpected errors are shown, logged and wrapped as
                        // Err_unable_to_download_launch_setup_file.
                        if (!_paramsMgr.IsSilentMode())
                        {
                            MessageBox.Show("Error while trying to download/install the setup file.\\n" + ex.Message,
                                "Software Upgrade", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        SupgdLogger.FileLogger.Error("Error while trying to download/install the setup file.\r\nException raised: " + ITBservice.GetExceptionFullMessage(ex));
                        throw new BoVersionningException(UpdateStatusCode.Err_unable_to_download_launch_setup_file, ex);
                    }
                }
                else if (frmUserResult == DialogResult.Abort) // User says "No I don't  want this"
                {
                    if (newStatusCode)
                    {
                        result = UpdateStatusCode.Stat_terminate_application_grace_period_expired;
                    }
                    else
                    {
                        result = UpdateStatusCode.Stat_waiting_application_termination_to_launch_setup;
                    }

                }
                else
                {
                    // Any answer other than OK or Abort, such as the dialog being closed, cancels
                    // without downloading.
                    result = UpdateStatusCode.Stat_setup_installation_cancelled;
                }
            }
            else if (NewFileUpgradeAvailable)
            {

                DialogResult frmUserResult = DialogResult.None;
                frmPatchsVersionningInfo frmPatchsVersioningInfo = null;

                // The patch dialog is skipped when every patch is commercial, and frmUserResult
                // stays None; commercial patches are installed without asking.
                if (!_paramsMgr.IsSilentMode())
                {
                    if (!FileUpgradeList.TrueForAll

                                (delegate(BoFileUpgrade x)
                                {
                                    return x.IsCommercialPatch;
                                }))
                    {
                        frmPatchsVersioningInfo = new frmPatchsVersionningInfo(_paramsMgr, this, _webFilesDownloader);
                        frmUserResult = frmPatchsVersioningInfo.ShowDialog();
                        frmPatchsVersioningInfo.Dispose();
                    }
                }

                // BusinessFileUpgradeAvailable alone is enough to continue, so commercial patches
                // are installed even when the user declined the others.
                if ((frmUserResult == DialogResult.OK) //Patch can be applied
                    || _paramsMgr.IsSilentMode()
                    || BusinessFileUpgradeAvailable) // Business patch (commercial advert)
                {
                    // TrueForAll is also true for an empty list. installCommercialPatch tells the
                    // updater to install only commercial patches, either because nothing else is
                    // listed or because the user was asked and did not press OK. Example: one
                    // Program patch and one commercial patch, and the user presses Later:
                    // commercialPatchOnly is false and installCommercialPatch is true, so
                    // everything is downloaded and the updater installs only the commercial patch.
                    bool commercialPatchOnly = FileUpgradeList.TrueForAll(x => x.IsCommercialPatch);
                    bool installCommercialPatch = commercialPatchOnly || (BusinessFileUpgradeAvailable && !_paramsMgr.IsSilentMode() &&(frmUserResult != DialogResult.OK));



                    try
                    {
                        // Every patch and its release notes are downloaded whatever
                        // installCommercialPatch says; the updater's commercial-only argument
                        // decides what gets installed.
                        if (DownloadArchiveFiles(_paramsMgr.DownloadFolder))
                        {
                            if (_paramsMgr.IsLaunchMode())
                            {
                                // Exit codes are read as in the setup branch: 0 is success,
                                // anything else a cancelled patch install.
                                exitCode = RunSoftwareUpdaterAttachedProcess(UpdateType.Patchs, commercialPatchOnly: installCommercialPatch);
                                if (exitCode != 0)
                                {
                                    result = UpdateStatusCode.Stat_patch_installation_cancelled;                                    
                                }
                                else
                                {
                                    result = UpdateStatusCode.Stat_no_error;
                                }
                            }
                            else
                            {
                                // The commercial-only argument is passed in detached mode too, so
                                // a user's Later still lets the commercial patch through.
                                RunSoftwareUpdater(UpdateType.Patchs, commercialPatchOnly: installCommercialPatch);
                                result = UpdateStatusCode.Stat_waiting_application_termination_to_launch_patch_install;
                            }

                            // These checks replace the updater's status. A commercial-only install
                            // is reported as up to date, and a partial install reports how the
                            // user declined the rest.
                            if (commercialPatchOnly)
                            {
                                result = UpdateStatusCode.Stat_version_is_up_to_date;
                                SupgdLogger.FileLogger.Info("Commercial patch only. Status returned = 'Stat_version_is_up_to_date'. However an advert will be installed.");
                            }
                            else if (installCommercialPatch)
                            {
                                SupgdLogger.FileLogger.Info("Commercial and other (User and/or Program) patches have to be installed");
                                // Abort means the user chose to exit from the patch dialog. Any
                                // other non-OK answer is reported as a cancelled patch install,
                                // even though the commercial patch was handed to the updater.
                                if (frmUserResult == DialogResult.Abort)
                                {
                                    if (newStatusCode)
                                    {
                                        result = UpdateStatusCode.Stat_terminate_application_grace_period_expired;
                                        SupgdLogger.FileLogger.Info("User deny install: New Status returned = 'Stat_terminate_application_grace_period_expired'");
                                    }
                                    else
                                    {
                                        result = UpdateStatusCode.Stat_waiting_application_termination_to_launch_setup;
                                        SupgdLogger.FileLogger.Info("User deny install: Old Status returned = 'Stat_waiting_application_termination_to_launch_setup'");
                                    }
                                }
                                else
                                {
                                    result = UpdateStatusCode.Stat_patch_installation_cancelled;
                                    SupgdLogger.FileLogger.Info("User deny install: Status returned = 'Stat_patch_installation_cancelled'");
                                }
                            }
                        }
                        else
                        {
                            SupgdLogger.FileLogger.Error("Error while trying to download the archive file.");
                            throw new BoVersionningException(UpdateStatusCode.Err_unable_to_download_unzip_archive_file);
                        }
                    }
                    catch (BoVersionningException boEx)
                    {
                        // Status codes from the download helpers pass through unchanged; other
                        // errors are logged and wrapped as archive download errors.
                        throw boEx;
                    }
                    catch (Exception ex)
                    {
                        SupgdLogger.FileLogger.Error("Error while trying to download/unzip the archive file.\r\nException raised: " + ITBservice.GetExceptionFullMessage(ex));
                        throw new BoVersionningException(UpdateStatusCode.Err_unable_to_download_unzip_archive_file, ex);
                    }
                }
                else if (frmUserResult == DialogResult.Abort) // User says "No I don't  want this"
                {
                    if (newStatusCode)
                    {
                        result = UpdateStatusCode.Stat_terminate_application_grace_period_expired;
                        SupgdLogger.FileLogger.Info("User clicked on button 'Exit': New Status returned = 'Stat_terminate_application_grace_period_expired'");
                    }
                    else
                    {
                        result = UpdateStatusCode.Stat_waiting_application_termination_to_launch_setup;
                        SupgdLogger.FileLogger.Info("User clicked on button 'Exit': New Status returned = 'Stat_terminate_application_grace_period_expired'");
                    }
                }
                else
                {
                    // Reached when the user answered neither OK nor Abort and no commercial patch
                    // is pending.
                    result = UpdateStatusCode.Stat_patch_installation_cancelled;
                    SupgdLogger.FileLogger.Info("User clicked on button 'Later': Status returned = 'Stat_patch_installation_cancelled'");
                }
            }
            else
            {
                // Neither flag is set in the stores, so nothing is downloaded.
                result = UpdateStatusCode.Stat_version_is_up_to_date;
            }

            return result;
        }

        public List<BoVersionningUpgradeBase> GetUpgradeList()
        {
            Version iVersion;
            List<BoVersionningUpgradeBase> upgradeList = new List<BoVersionningUpgradeBase>();


            if (LastMajorUpgrade != null)
            {
                // When the running version is at or past the major version, the chain starts from
                // the running version, so only minor upgrades that start there are added.
                if (LastMajorUpgrade.Version.CompareTo(_runningVersion) > 0)
                {
                    upgradeList.Add(LastMajorUpgrade);
                    iVersion = LastMajorUpgrade.Version;
                }
                else
                {
                    iVersion = _runningVersion;
                }

                // Requires _runningVersion and LastUpgrade from a previous check; LastUpgrade is
                // never null here because FindLastUpgrade falls back to the major upgrade.
                while (iVersion.CompareTo(LastUpgrade.Version) < 0)
                {
                    // VersionStart must match exactly; when two minors share a start, the first in
                    // list order is used.
                    BoMinorUpgrade minUpg = LastMajorUpgrade.MinorUpgradeList.Find(min => min.VersionStart.CompareTo(iVersion) == 0);
                    if (minUpg != null)
                    {
                        upgradeList.Add(minUpg);
                        iVersion = minUpg.VersionEnd;
                    }
                    else
                    {
                        // A gap in the chain ends the walk early, so the list may stop short of
                        // LastUpgrade.
                        break;
                    }
                }

                // Only this branch stores the list used by GetUpdateCriticityLevel and
                // GetUpdateSize.
                _listUpgradeNeeded = upgradeList;
            }
            else if (_listFileUpgrade != null && _listFileUpgrade.Count > 0)
            {
                foreach (BoFileUpgrade upg in _listFileUpgrade)
                {
                    upgradeList.Add(upg);
                }
            }

            return upgradeList;
        }

        /// <summary>
        /// Starts at HighlyRecommended and rises to the highest criticity among the needed upgrades
        /// by enum order; an empty list returns HighlyRecommended. It iterates _listUpgradeNeeded,
        /// so GetUpgradeList must have stored a list first.
        /// </summary>
        public VersionningCriticityLevel GetUpdateCriticityLevel()
        {
            VersionningCriticityLevel criticityValue = VersionningCriticityLevel.HighlyRecommended;

            foreach (BoVersionningUpgradeBase upgrade in _listUpgradeNeeded)
            {
                if (criticityValue.CompareTo(upgrade.Criticity) < 0)
                {
                    criticityValue = upgrade.Criticity;
                }
            }

            return criticityValue;
        }

        /// <summary>
        /// Sum of FileSize over the stored needed upgrades, 0 for an empty list; it has the same
        /// precondition as GetUpdateCriticityLevel.
        /// </summary>
        public long GetUpdateSize()
        {
            long totalSize = 0L;

            foreach (BoVersionningUpgradeBase upgrade in _listUpgradeNeeded)
            {
                totalSize += upgrade.FileSize;
            }

            return totalSize;
        }


        /// <summary>
        /// Stages the setup files in the temp folder, then moves them to exePath\Setup. Returns
        /// false without touching anything when exePath is empty; failed downloads or moves also
        /// give false, and unexpected errors become Err_unable_to_download_setup_file.
        /// </summary>
        private bool DownloadSetupFiles(string exePath)
        {
            bool ret = true;

            BoVersionningUpgradeBase upgrade = null;

            if (string.IsNullOrEmpty(exePath))
            {
                return false;
            }

            string versionFileName = _paramsMgr.GetVersionFileName();
            string productName     = _paramsMgr.GetProductName();

            try
            {
                // The staging folder is keyed by product name only.
                string tempFolderPath = Path.Combine(Path.GetTempPath(), productName, SETUP_DOWNLOAD_FOLDER);
                if (!Directory.Exists(tempFolderPath))
                {
                    Directory.CreateDirectory(tempFolderPath);
                }
                else
                {
                    // Only top-level files are removed, so leftovers from an earlier run are not
                    // moved along with this one.
                    Directory.GetFiles(tempFolderPath).ToList().ForEach(x => File.Delete(x));
                }

                // The versions data held by the loader goes into the same folder as the downloads,
                // so it is moved to the download folder with them, and last.
                _versionningDataLoader.WriteXmlVersionsFile(Path.Combine(tempFolderPath, versionFileName));

                // ret &= keeps downloading after a failed file but makes the overall result false.
                // Iterating GetUpgradeList also stores _listUpgradeNeeded.
                foreach (BoVersionningUpgradeBase upg in GetUpgradeList())
                {
                    upgrade = upg;
                    ret &= _webFilesDownloader.DownloadFile(new SignedFile(Path.GetFileName(upg.FilePath), upg.FileChecksum),
                                                           tempFolderPath, true);

                }

                // Nothing is moved if any download failed.
                if (ret)
                {
                    string ReplicationFolderPath = Path.Combine(exePath, SETUP_DOWNLOAD_FOLDER);                    
                    ret = MoveToReplicationFolder(versionFileName, tempFolderPath, ReplicationFolderPath);
                }

            }
            catch (BoVersionningException)
            {
                // Status codes raised by the downloader pass through unchanged; only other
                // exceptions are wrapped below.
                throw;
            }
            catch (Exception ex)
            {
                // upgrade names the file being handled when the error happened; it is null if the
                // failure came before the loop.
                if (upgrade != null)
                {
                    SupgdLogger.FileLogger.Error(("Unable to download setup file: " + upgrade.FilePath) + ".\r\nException raised: " + ITBservice.GetExceptionFullMessage(ex));
                }
                throw new BoVersionningException(UpdateStatusCode.Err_unable_to_download_setup_file, ex);
            }

            return ret;
        }

        /// <summary>
        /// Same staging as DownloadSetupFiles, but for every file upgrade and its release notes,
        /// into zipPath\FileUpgrades, with a temp folder keyed by company and product.
        /// </summary>
        private bool DownloadArchiveFiles(string zipPath)
        {
            bool ret = true;

            BoVersionningUpgradeBase upgrade = null;

            if (string.IsNullOrEmpty(zipPath))
            {
                return false;
            }
            string versionFileName = _paramsMgr.GetVersionFileName();
            string companyName     = _paramsMgr.GetCompanyName();
            string productName     = _paramsMgr.GetProductName();

            try
            {
                string tempFolderPath = Path.Combine(Path.GetTempPath(), companyName, productName, PATCHS_DOWNLOAD_FOLDER);
                if (!Directory.Exists(tempFolderPath))
                {
                    Directory.CreateDirectory(tempFolderPath);
                }
                else
                {
                    Directory.GetFiles(tempFolderPath).ToList().ForEach(x => File.Delete(x));
                }

                _versionningDataLoader.WriteXmlVersionsFile(Path.Combine(tempFolderPath, versionFileName));

                // Uses the whole file upgrade list from the last check, whatever level or
                // commercial status each patch has.
                foreach (BoVersionningUpgradeBase upg in _listFileUpgrade)
                {
                    upgrade = upg;
                    ret &= _webFilesDownloader.DownloadFile(new SignedFile(Path.GetFileName(upg.FilePath), upg.FileChecksum),
                                                            tempFolderPath, false);
                    // Release notes are checked against their own checksum; a failure here also
                    // makes the whole result false.
                    ret &= _webFilesDownloader.DownloadFile(new SignedFile(Path.GetFileName(upg.ReleaseNotesFilePath), upg.ReleaseNotesChecksum),
                                                            tempFolderPath, false);

                }
                if (ret)
                {
                    string ReplicationFolderPath = Path.Combine(zipPath, PATCHS_DOWNLOAD_FOLDER);                    
                    ret = MoveToReplicationFolder(versionFileName, tempFolderPath, ReplicationFolderPath);
                }
            }
            catch (BoVersionningException)
            {
                throw;
            }
            catch (Exception ex)
            {
                if (upgrade != null)
                {
                    SupgdLogger.FileLogger.Error(("Unable to download archive file: " + upgrade.FilePath)
                                                + ".\r\nException raised: " + ITBservice.GetExceptionFullMessage(ex));
                }
                throw new BoVersionningException(UpdateStatusCode.Err_unable_to_download_unzip_archive_file, ex);
            }
            finally
            {
                // Runs on success and failure alike and removes the whole company\product temp
                // tree, including the staging folder. A failed delete is only logged, so it cannot
                // hide the real outcome.
                string tempFolderPath = Path.Combine(Path.GetTempPath(), companyName, productName);
                try
                {
                    if (Directory.Exists(tempFolderPath))
                    {
                        Directory.Delete(tempFolderPath, true);
                    }
                }
                catch (Exception ex)
                {
                    SupgdLogger.FileLogger.Warn(string.Format("An error occured while deleting temporary download file tree {0}.\r\nException raised: {1}", tempFolderPath, ITBservice.GetExceptionFullMessage(ex)));
                }

            }

            return ret;
        }


        /// <summary>
        /// Moves every top-level file of the temp folder into the replication folder, replacing
        /// existing files and granting access on each. It stops at the first failure and returns
        /// false, leaving the remaining files, including the versions file, in the temp folder.
        /// </summary>
        private bool MoveToReplicationFolder(string VersionsFileName, string TemporaryFolderPath, string ReplicationFolderPath)
        {
            bool result = true;
            List<string> FilesPathList = Directory.GetFiles(TemporaryFolderPath).ToList();

            // The versions file is matched by a case-insensitive suffix on the full path.
            string versionsFilePath = FilesPathList.Find(x => x.EndsWith(VersionsFileName, StringComparison.InvariantCultureIgnoreCase));

            // Make sure the Versions.xml file is written in the last position in the list and will be moved last
            if (versionsFilePath != null)
            {
                // With the versions file last, every other file of the set is already in place
                // when it arrives.
                FilesPathList.Remove(versionsFilePath);
                FilesPathList.Add(versionsFilePath);
            }

            if (!Directory.Exists(ReplicationFolderPath))
            {
                Directory.CreateDirectory(ReplicationFolderPath);
            }

            foreach (string filePath in FilesPathList)
            {
                // The destination is built by replacing the temp folder prefix in the path, so
                // <temp>\FileUpgrades\a.zip becomes <replication folder>\a.zip.
                string destFilePath = filePath.Replace(TemporaryFolderPath, ReplicationFolderPath);
                try
                {
                    // File.Move throws if the destination exists, so the old copy is deleted
                    // first.
                    if (File.Exists(destFilePath))
                    {
                        File.Delete(destFilePath);
                    }
                    File.Move(filePath, destFilePath);
                    ITBSvc.GrantAccess(destFilePath);
                }
                catch (Exception ex)
                {
                    SupgdLogger.FileLogger.Error(string.Format("Can't move file from \"{0}\" to \"{1}\":\r\n{2}", filePath, destFilePath, ITBservice.GetExceptionFullMessage(ex)));
                    result = false;
                    break;
                }

            }
            return result;
        }


        /// <summary>
        /// Starts SoftwareUpdater.exe from the application's startup folder without waiting. It
        /// passes twelve space-separated arguments: process id, install path, download path,
        /// versions file name, update type number, the three extended versions, company, product,
        /// the commercial-only flag, and "1" as the last one.
        /// </summary>
        private void RunSoftwareUpdater(UpdateType updateType, bool commercialPatchOnly = false)
        {
            string currPID         = string.Empty;
            string currInstallPath = string.Empty;
            string downloadPath    = string.Empty;
            string extendedAppVersion = "";
            string extendedpatchVersion = "";
            string extendedbusinesspatchVersion = "";
            string companyName = "";
            string productName = "";
            string commercialOnly = "";
            string attachedProcessFlag = "1";

            try
            {
                // Passes the id of the first running process with the product name, or this
                // process's own id when there is none.
                if (Process.GetProcessesByName(_paramsMgr.GetProductName()).Any())
                {
                    currPID = Process.GetProcessesByName(_paramsMgr.GetProductName()).First().Id.ToString();
                }
                else
                {
                    currPID = Process.GetCurrentProcess().Id.ToString();
                }

                currInstallPath = _paramsMgr.GetProductInstallFolder();
                currInstallPath += "\\";
                // A backslash is added and the path is wrapped as "path\\". In Windows
                // command-line parsing a backslash before a quote escapes it, while two
                // backslashes give one backslash and a closing quote. Example: C:\App becomes
                // "C:\App\\" on the command line and is read back as C:\App\.
                currInstallPath = "\"" + currInstallPath + "\\\"";

                // The download path must name the same subfolder the download helpers moved the
                // files into.
                if (updateType == UpdateType.Patchs)
                {
                    downloadPath = Path.Combine(_paramsMgr.DownloadFolder, PATCHS_DOWNLOAD_FOLDER);
                }
                else
                {
                    downloadPath = Path.Combine(_paramsMgr.DownloadFolder, SETUP_DOWNLOAD_FOLDER);
                }

                downloadPath += "\\";
                downloadPath = "\"" + downloadPath + "\\\"";

                // The update type is passed as its integer value, so the enum values are part of
                // the command line the updater reads.
                string tupdateType = ((int)updateType).ToString();
                // These fields are set by CheckVersionsOnServer. Without a prior check they are
                // null, the calls throw, and the failure is reported through the catches below.
                extendedAppVersion = extendedApplicationVersion.GetExtendedVersion();
                extendedpatchVersion = extendedUserpatchVersion.GetExtendedVersion();
                extendedbusinesspatchVersion = extendedBusinesspatchVersion.GetExtendedVersion();

                companyName = _paramsMgr.GetCompanyName();
                if (string.IsNullOrEmpty(companyName))
                {
                    SupgdLogger.FileLogger.Error("Can't find the CompanyName in the Param manager or in Application info either. Software Updater needs a value for CompanyName");
                    // This exception is caught by the catches below and wrapped again, so the
                    // caller sees Err_unable_to_extract_files_from_zip with it as the inner
                    // exception.
                    throw new BoVersionningException(UpdateStatusCode.Err_General_Exception_Raised);
                }

                companyName = string.Format("\"{0}\"", companyName);
                productName = _paramsMgr.GetProductName();
                if (string.IsNullOrEmpty(productName))
                {
                    SupgdLogger.FileLogger.Error("Can't find the ProductName in the Param manager or in Application info  either. Software Updater needs a value for ProductName");
                    throw new BoVersionningException(UpdateStatusCode.Err_General_Exception_Raised);
                }
                productName = string.Format("\"{0}\"", productName);

                // bool.ToString gives "True" or "False".
                commercialOnly = commercialPatchOnly.ToString(CultureInfo.InvariantCulture);

                string arguments = currPID + " "
                                 + currInstallPath + " "
                                 + downloadPath + " "
                                 + _paramsMgr.GetVersionFileName() + " "
                                 + tupdateType + " "
                                 + extendedAppVersion + " "
                                 + extendedpatchVersion + " "
                                 + extendedbusinesspatchVersion + " "
                                 + companyName + " "
                                 + productName + " "
                                 + commercialOnly + " " + attachedProcessFlag;

                // Disposing the Process object after Start only releases the handle; the updater
                // keeps running.
                using (Process p = new Process
                {
                    StartInfo = 
                    {
                        Arguments = arguments,
                        WorkingDirectory = Application.StartupPath,
                        FileName = "SoftwareUpdater.exe"
                    }
                })
                {
                    p.Start();
                }

            }
            catch (InvalidOperationException ex)
            {
                // Every failure type ends with the same status code; only the logged text differs.
                SupgdLogger.FileLogger.Error("The executable filename is null");
                throw new BoVersionningException(UpdateStatusCode.Err_unable_to_extract_files_from_zip, ex);
            }
            catch (Win32Exception ex)
            {
                string errorMsg = " An error occurred when opening the associated file.\n"
                                + "-or-\n"
                                + "The sum of the length of the arguments and the length of the full path to the process exceeds 2080.";
                SupgdLogger.FileLogger.Error(errorMsg);
                throw new BoVersionningException(UpdateStatusCode.Err_unable_to_extract_files_from_zip, ex);
            }
            catch (FileNotFoundException ex)
            {
                SupgdLogger.FileLogger.Error("The PATH environment variable has a string containing quotes.");
                throw new BoVersionningException(UpdateStatusCode.Err_unable_to_extract_files_from_zip, ex);
            }
            catch (Exception ex)
            {
                SupgdLogger.FileLogger.Error("Exception raised : " + ITBservice.GetExceptionFullMessage(ex));
                throw new BoVersionningException(UpdateStatusCode.Err_unable_to_extract_files_from_zip, ex);
            }
        }

        /// <summary>
        /// Same argument list as RunSoftwareUpdater, with "0" as the last argument, but it waits
        /// for the updater and returns its exit code. When no product process is running, the PID
        /// sent is -1 rather than this process's id, and company and product fall back to the
        /// Application values when the parameters are empty.
        /// </summary>
        private int RunSoftwareUpdaterAttachedProcess(UpdateType updateType, bool commercialPatchOnly = false)
        {
            string currPID         = string.Empty;
            string currInstallPath = string.Empty;
            string downloadPath    = string.Empty;
            string extendedAppVersion = "";
            string extendedpatchVersion = "";
            string extendedbusinesspatchVersion = "";
            string companyName = "";
            string productName = "";
            string commercialOnly = "";
            const string attachedProcessFlag = "0";

            try
            {
                if (Process.GetProcessesByName(_paramsMgr.GetProductName()).Any())
                {
                    currPID = Process.GetProcessesByName(_paramsMgr.GetProductName()).First().Id.ToString();
                }
                else
                {
                    currPID = "-1";
                }

                currInstallPath = _paramsMgr.GetProductInstallFolder();
                currInstallPath += "\\";
                currInstallPath = "\"" + currInstallPath + "\\\"";

                if (updateType == UpdateType.Patchs)
                {
                    downloadPath = Path.Combine(_paramsMgr.DownloadFolder, PATCHS_DOWNLOAD_FOLDER);
                }
                else
                {
                    downloadPath = Path.Combine(_paramsMgr.DownloadFolder, SETUP_DOWNLOAD_FOLDER);
                }

                downloadPath += "\\";
                downloadPath = "\"" + downloadPath + "\\\"";

                string tupdateType = ((int)updateType).ToString();
                extendedAppVersion = extendedApplicationVersion.GetExtendedVersion();
                extendedpatchVersion = extendedUserpatchVersion.GetExtendedVersion();
                extendedbusinesspatchVersion = extendedBusinesspatchVersion.GetExtendedVersion();

                // Parameter values take priority; Application.CompanyName is used only when the
                // parameter is empty, and an empty result from both aborts the launch.
                if (!string.IsNullOrEmpty(_paramsMgr.GetCompanyName()))
                {
                    companyName = _paramsMgr.GetCompanyName();
                }
                else if (!string.IsNullOrEmpty(Application.CompanyName))
                {
                    companyName = Application.CompanyName;
                }
                else
                {
                    SupgdLogger.FileLogger.Error("Can't find the CompanyName in the Param manager or in Application info either. Software Updater needs a value for CompanyName");
                    throw new BoVersionningException(UpdateStatusCode.Err_General_Exception_Raised);
                }

                companyName = string.Format("\"{0}\"", companyName);

                if (!string.IsNullOrEmpty(_paramsMgr.GetProductName()))
                {
                    productName = _paramsMgr.GetProductName();
                }
                else if (!string.IsNullOrEmpty(Application.ProductName))
                {
                    productName = Application.ProductName;
                }
                else
                {
                    SupgdLogger.FileLogger.Error("Can't find the ProductName in the Param manager or in Application info  either. Software Updater needs a value for ProductName");
                    throw new BoVersionningException(UpdateStatusCode.Err_General_Exception_Raised);
                }
                productName = string.Format("\"{0}\"", productName);


                commercialOnly = commercialPatchOnly.ToString(CultureInfo.InvariantCulture);

                string arguments = currPID + " "
                                 + currInstallPath + " "
                                 + downloadPath + " "
                                 + _paramsMgr.GetVersionFileName() + " "
                                 + tupdateType + " "
                                 + extendedAppVersion + " "
                                 + extendedpatchVersion + " "
                                 + extendedbusinesspatchVersion + " "
                                 + companyName + " "
                                 + productName + " "
                                 + commercialOnly + " " + attachedProcessFlag;

                using (Process softwareUpdater = new Process())
                {
                    softwareUpdater.StartInfo.Arguments = arguments;
                    softwareUpdater.StartInfo.WorkingDirectory = Application.StartupPath;
                    softwareUpdater.StartInfo.FileName = "SoftwareUpdater.exe";
                    softwareUpdater.Start();
                    // Blocks the calling thread, a UI thread included, until the updater exits.
                    softwareUpdater.WaitForExit();

                    // Returned from inside the using block, so the exit code is read before the
                    // Process object is disposed.
                    return softwareUpdater.ExitCode;
                }
            }
            catch (InvalidOperationException ex)
            {
                SupgdLogger.FileLogger.Error("The executable filename is null");
                throw new BoVersionningException(UpdateStatusCode.Err_unable_to_extract_files_from_zip, ex);
            }
            catch (Win32Exception ex)
            {
                string errorMsg = " An error occurred when opening the associated file.\n"
                                + "-or-\n"
                                + "The sum of the length of the arguments and the length of the full path to the process exceeds 2080.";
                SupgdLogger.FileLogger.Error(errorMsg);
                throw new BoVersionningException(UpdateStatusCode.Err_unable_to_extract_files_from_zip, ex);
            }
            catch (FileNotFoundException ex)
            {
                SupgdLogger.FileLogger.Error("The PATH environment variable has a string containing quotes.");
                throw new BoVersionningException(UpdateStatusCode.Err_unable_to_extract_files_from_zip, ex);
            }
            catch (Exception ex)
            {
                SupgdLogger.FileLogger.Error("Exception raised : " + ITBservice.GetExceptionFullMessage(ex));
                throw new BoVersionningException(UpdateStatusCode.Err_unable_to_extract_files_from_zip, ex);
            }
        }
        
        /// <summary>
        /// Raises the stored user extended version to at least the running version and writes the
        /// store back; this happens on every check that gets past the site list test.
        /// </summary>
        private UserAppVersions InitUserExtendedVersions()
        {
            UserAppVersions userAppVersions = new UserAppVersions(_paramsMgr.GetCompanyName(), _paramsMgr.GetProductName());
            userAppVersions.Read();

            userAppVersions.ExtendedApplicationVersion = InitExtendedVersions(userAppVersions.ExtendedApplicationVersion);
            SupgdLogger.FileLogger.Info("InitUserExtendedVersions(): ExtendedApplicationVersion = " + userAppVersions.ExtendedApplicationVersion);


            userAppVersions.Write();

            return userAppVersions;
        }

        /// <summary>
        /// Does the same for the program store, for both the application and the business patch
        /// extended versions.
        /// </summary>
        private ProgramAppVersions InitProgramExtendedVersions()
        {
            ProgramAppVersions programAppVersions = new ProgramAppVersions(_paramsMgr.GetCompanyName(), _paramsMgr.GetProductName());
            programAppVersions.Read();

            programAppVersions.ExtendedApplicationVersion = InitExtendedVersions(programAppVersions.ExtendedApplicationVersion);
            SupgdLogger.FileLogger.Info("InitProgramExtendedVersions(): ExtendedApplicationVersion = " + programAppVersions.ExtendedApplicationVersion);

            programAppVersions.ExtentedBusinessPatchVersion = InitExtendedVersions(programAppVersions.ExtentedBusinessPatchVersion);
            SupgdLogger.FileLogger.Info("InitProgramExtendedVersions(): ExtentedBusinessPatchVersion = " + programAppVersions.ExtentedBusinessPatchVersion);

            programAppVersions.Write();

            return programAppVersions;
        }

        /// <summary>
        /// Returns the larger of the running version's extended form and the stored value. An empty
        /// stored value gives the running version, and on a tie the stored value is kept. Needs
        /// _runningVersion, which CheckVersionsOnServer sets before calling.
        /// </summary>
        private string InitExtendedVersions(string extendedApplicationVersion)
        {
            BoExtendedAppVersion baseExtendedAppVersion = new BoExtendedAppVersion(_runningVersion);
            string resultExtendedVersion = baseExtendedAppVersion.GetExtendedVersion();
            if (!string.IsNullOrEmpty(extendedApplicationVersion))
            {
                BoExtendedAppVersion registryExtAppVersion = new BoExtendedAppVersion(extendedApplicationVersion);
                if (baseExtendedAppVersion > registryExtAppVersion)
                {
                    resultExtendedVersion = baseExtendedAppVersion.GetExtendedVersion();
                }
                else
                {
                    resultExtendedVersion = registryExtAppVersion.GetExtendedVersion();
                }
            }
            SupgdLogger.FileLogger.Info("InitExtendedVersions() returned : " + resultExtendedVersion);
            return resultExtendedVersion;
        }

        /// <summary>
        /// Tries the sources in order and stops at the first one that connects, even if its
        /// versions file cannot be loaded or shows nothing new. A source that throws is recorded in
        /// LastException and result and the next one is tried; those values stay unless a later
        /// source finds an upgrade.
        /// </summary>
        private UpdateStatusCode CheckVersionsOnServer(string appVersion, List<IVersionningDataWebSite> listServerUrl)
        {
            UpdateStatusCode result = UpdateStatusCode.Stat_no_error;
            LastException = null;
            // An empty list aborts the check with Err_Parameter_Missing_WebList before anything is
            // written.
            if (listServerUrl.Count == 0)
            {
                SupgdLogger.FileLogger.Error("Missing parameter list of web server");
                throw new BoVersionningException(UpdateStatusCode.Err_Parameter_Missing_WebList);
            }

            // A malformed version string throws here, and CheckVersion reports that as a general
            // error.
            _runningVersion = new Version(appVersion);


            // The program store is initialised before the user store, and both are written on
            // every check before any source is contacted.
            ProgramAppVersions prgAppVersions = InitProgramExtendedVersions();
            extendedApplicationVersion = new BoExtendedAppVersion(prgAppVersions.ExtendedApplicationVersion);
            SupgdLogger.FileLogger.Info("extendedApplicationVersion = " + extendedApplicationVersion.GetExtendedVersion());

            UserAppVersions userAppVersions = InitUserExtendedVersions();
            extendedUserpatchVersion = new BoExtendedAppVersion(userAppVersions.ExtendedApplicationVersion);
            SupgdLogger.FileLogger.Info("extendedUserpatchVersion = " + extendedUserpatchVersion.GetExtendedVersion());

            extendedBusinesspatchVersion = new BoExtendedAppVersion(prgAppVersions.ExtentedBusinessPatchVersion);
            SupgdLogger.FileLogger.Info("extendedBusinesspatchVersion = " + extendedBusinesspatchVersion.GetExtendedVersion());

            // WebSites are sorted in the following way:
            // - Replication service instances only, if any is defined
            // - Otherwise file replication folders first, then web servers
            List<IVersionningDataWebSite> sortedWebsites;
            if (listServerUrl.Any(i => i is BoVersionningDataReplicationServiceInstance))
            {
                sortedWebsites = listServerUrl.Where(i => i is BoVersionningDataReplicationServiceInstance).ToList();
            }
            else
            {
                sortedWebsites = new List<IVersionningDataWebSite>();
                // Where keeps the configured order within each group.
                sortedWebsites.AddRange(listServerUrl.Where(i => i.IsAWebSite == false));
                sortedWebsites.AddRange(listServerUrl.Where(i => i.IsAWebSite));
            }

            // Loop and checks all defined web-servers  iteration  
            foreach (IVersionningDataWebSite webSite in sortedWebsites)
            {
                try
                {
                    // Returns false only for a missing replication folder; an unreachable web
                    // server throws instead.
                    if (ConnectToServer(webSite))
                    {
                        // The loader must use the downloader of the source just registered.
                        _versionningDataLoader.SetWebFilesDownloader(_webFilesDownloader);

                        // get files from server
                            if (_versionningDataLoader.LoadVersionningWebXmlFile(_webSite, _paramsMgr.GetVersionFileName()))
                            {
                                // A null result skips the setup search but still lets the patch
                                // search below run.
                                _listMajorUpgrade = _versionningDataLoader.ParseVersionningMajorUpgradeData();

                                if (_listMajorUpgrade != null)
                                {
                                    LastMajorUpgrade = FindLastMajorUpgrade();
                                    if (LastMajorUpgrade != null)
                                    {
                                        LastUpgrade = FindLastUpgrade();

                                        // The baseline is the stored extended application version,
                                        // not only the running version, so a patch that raised it
                                        // stops an equal setup from being offered.
                                        if (LastUpgrade != null && IsServerSoftwareVersionNewer())
                                        {
                                            result = UpdateStatusCode.Stat_last_upgrade_found_on_server;
                                            LastException = null;
                                        }
                                    }
                                }

                                // Only if no upgrade has been found, sets the file upgades with found file ones
                                if (result != UpdateStatusCode.Stat_last_upgrade_found_on_server)
                                {
                                    // Reçoit tous patchs des disponibles - peu importe leur niveau 0,1,2
                                    _listFileUpgrade = _versionningDataLoader.ParseVersionningFileUpgradeData(ExtendedAppVersion, ExtendedUserpatchVersion, ExtendedBusinesspatchVersion);

                                    // Checks if a Patch is to be offered...
                                    if (_listFileUpgrade != null && _listFileUpgrade.Count>0)
                                    {
                                    // Any non-empty patch list counts, whatever the level of its
                                    // patches; CheckVersion sorts them into the flags.
                                    result = UpdateStatusCode.Stat_last_file_upgrade_found_on_server;
                                    LastException = null;
                                }

                            }
                        }
                        break;
                    }
                }
                catch (BoVersionningException ex)
                {
                    // The loop continues with the next source after recording the failure.
                    LastException = ex;
                    result = ex.StatusCode;
                }
                catch (Exception exception)
                {
                    SupgdLogger.FileLogger.Error("Error while checking versions on server.\r\nGeneral exception raised: " + ITBservice.GetExceptionFullMessage(exception));
                    LastException = exception;
                    result = UpdateStatusCode.Err_checking_versions_on_server;
                }
            }

            
            return result;
        }

        /// <summary>
        /// Determines if server software version is newer than
        /// the one converted the last upgrade on server.
        /// </summary>
        /// <returns>
        /// True if server software is newer, false otherwise.
        /// </returns>
        private bool IsServerSoftwareVersionNewer()
        {
            bool result = false;

            if (LastUpgrade != null)
            {
                Version iVersion = new Version(ExtendedAppVersion.GetVersionOnFourDigits());

                result = LastUpgrade.Version.CompareTo(iVersion) > 0;
                SupgdLogger.FileLogger.Info(string.Format("currentVersion = {0} / LastUpgradeVersion = {1} / status = {2}", iVersion.ToString(), LastUpgrade.Version.ToString(), result));
            }

            return result;
        }

        /// <summary>
        /// Determines the latest major upgrade available
        /// </summary>
        /// <returns>
        /// The last major upgrade
        /// </returns>
        private BoMajorUpgrade FindLastMajorUpgrade()
        {
            BoMajorUpgrade result = null;

            try
            {
                if (_listMajorUpgrade != null && _listMajorUpgrade.Count > 0)
                {
                    // Picks the first major upgrade that no other exceeds by Version, so ties go
                    // to the earlier entry. The nested scan is quadratic in the list size.
                    result = _listMajorUpgrade.Find(
                        delegate(BoMajorUpgrade newerMaj)
                        {
                            return !_listMajorUpgrade.Exists(
                                 delegate(BoMajorUpgrade maj)
                                 {
                                     return maj.Version.CompareTo(newerMaj.Version) > 0;
                                 });
                        });
                }
            }
            catch (Exception ex)
            {
                SupgdLogger.FileLogger.Error("Unable to find last major upgrade.\r\nException raised : " + ITBservice.GetExceptionFullMessage(ex));
                // Errors in the Version comparisons are reported as
                // Err_unable_to_find_last_major_upgrade.
                throw new BoVersionningException(UpdateStatusCode.Err_unable_to_find_last_major_upgrade, ex);
            }

            return result;
        }

        private BoVersionningUpgradeBase FindLastUpgrade()
        {
            BoVersionningUpgradeBase result = null;
            try
            {
                if (LastMajorUpgrade != null)
                {
                    // Same selection over the minor upgrades, by VersionEnd.
                    BoMinorUpgrade lastMinorUpgrade = LastMajorUpgrade.MinorUpgradeList.Find(
                        delegate(BoMinorUpgrade newerMin)
                        {
                            return !LastMajorUpgrade.MinorUpgradeList.Exists(
                                 delegate(BoMinorUpgrade min)
                                 {
                                     return min.VersionEnd.CompareTo(newerMin.VersionEnd) > 0;
                                 });
                        });

                    // With no minor upgrades the major itself is the last upgrade.
                    result = (lastMinorUpgrade != null) ? lastMinorUpgrade
                                                        : (BoVersionningUpgradeBase)LastMajorUpgrade;
                }
            }
            catch (Exception ex)
            {
                SupgdLogger.FileLogger.Error("Unable to find the latest Major upgrade (major or minor).\r\nException raised : " + ITBservice.GetExceptionFullMessage(ex));
                throw new BoVersionningException(UpdateStatusCode.Err_unable_to_find_last_upgrade, ex);
            }

            return result;
        }

        /// <summary>
        /// Turns a stored detection date into a flag: only a date that parses with the invariant
        /// culture to MinValue means nothing was detected. An empty or unparseable value counts as
        /// detected, so a store that was never written reports true until a check writes MinValue.
        /// </summary>
        private bool IsNewVersionAvailable(string previousUpdateDetectedDate)
        {
            bool result = true;

            SupgdLogger.FileLogger.Info("previousUpdateDetectedDate = " + previousUpdateDetectedDate);
            if (!string.IsNullOrEmpty(previousUpdateDetectedDate))
            {
                try
                {
                    DateTime tmpDate;
                    if (DateTime.TryParse(previousUpdateDetectedDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out tmpDate))
                    {
                        SupgdLogger.FileLogger.Info("previousUpdateDetectedDate == DateTime.MinValue is " + (tmpDate == DateTime.MinValue).ToString());
                        result = tmpDate != DateTime.MinValue;
                    }
                    else
                    {
                        SupgdLogger.FileLogger.Error("Error : DateTime.TryParse(" + previousUpdateDetectedDate + ") return False");
                        result = true;
                    }


                }
                catch (Exception ex)
                {
                    SupgdLogger.FileLogger.Error("DateTime.TryParse(" + previousUpdateDetectedDate + ").\r\nException raised : " + ITBservice.GetExceptionFullMessage(ex));
                    result = true;
                }
            }
            else
            {
                SupgdLogger.FileLogger.Error("Can't get last detected date, Error : Date is empty.");
                result = true;
            }

            SupgdLogger.FileLogger.Info("IsNewVersionAvailable() returned : " + result.ToString());
            return result;
        }

        /// <summary>
        /// Turns a flag into the date string to store. True with MinValue stored gives the current
        /// time; true with an earlier real date keeps it; true with an empty or unparseable value
        /// returns it unchanged, so the setters skip the write. False always gives MinValue. Dates
        /// are written with the invariant culture to match the parse.
        /// </summary>
        private string SetUpdateDetectionDate(bool isNewVersion, string previousUpdateDetectedDate)
        {
            string result = previousUpdateDetectedDate;

            SupgdLogger.FileLogger.Info("previousUpdateDetectedDate = " + previousUpdateDetectedDate);
            if (isNewVersion)
            {
                // Check if update flag has already been set before
                try
                {
                    DateTime tmpDate;
                    if (DateTime.TryParse(previousUpdateDetectedDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out tmpDate))
                    {
                        SupgdLogger.FileLogger.Info("previousUpdateDetectedDate == DateTime.MinValue is " + (tmpDate == DateTime.MinValue).ToString());
                        if (tmpDate == DateTime.MinValue)
                        {
                            result = DateTime.Now.ToString(CultureInfo.InvariantCulture);
                        }
                    }
                }
                catch // Ignore exceptions
                {
                    SupgdLogger.FileLogger.Error("The previous update detected date value has been corrupted");
                }
            }
            else
            {
                result = DateTime.MinValue.ToString(CultureInfo.InvariantCulture);
            }

            SupgdLogger.FileLogger.Info("SetUpdateDetectionDate() returned = " + result);
            return result;
        }
        #endregion Public methods

        #region Implement IDisposable
        /// <summary>
        /// Public IDisposable call
        /// </summary>
        public void Dispose()
        {
            // The downloader and the mutex are released. The dialogs are released once answered.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Free the instance variables of this object.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_webFilesDownloader != null)
                {
                    _webFilesDownloader.Dispose();
                    _webFilesDownloader = null;
                }
                _checkVersionSyncMutex.Close();

            }
        }
        #endregion
    }
}

using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using ValneTia;
using log4net;
using log4net.Config;
using Microsoft.Win32;
using SoftwareUpgrade.BusinessObject.Logging;
using SoftwareUpgrade.BusinessObject.Versionning;
using SoftwareUpgrade.Models;

namespace SoftwareUpgrade.BusinessObject.Upgrade
{
    /*
     * Creation Guid for interface, class, factory using Visual Studio: Tools-Create GUID
     * Generation of Type Library through command prompt(run as administrator):
     * "{Path .NET Framework}\RegAsm.exe" {Path of dll or exe}\SoftwareUpdate.dll" /tlb:SoftwareUpgrade.tlb /codebase
     * Registering a DLL
     * "{Path .NET Framework}\RegAsm.exe" {Path of dll}\SoftwareUpdate.dll" /codebase
     * 
     * Unregistering a DLL
     * "{Path .NET Framework}\RegAsm.exe" /u {Path of dll}\SoftwareUpdate.dll" /codebase
     * 
     */
    [Guid("75F6E794-E08E-48a3-B158-963D4012BC76")]
    [ClassInterface(ClassInterfaceType.None)]
    public class BoSoftwareUpgrade : ISoftwareUpgrade
    {
        /// <summary>
        /// Object that launch the versionning process 
        /// </summary>
        private BoVersionningMgr _versionningMgr;

        public string LastExceptionMessage { get; private set; }

        /// <summary>
        /// Volatile so the double-checked lock in Instance never hands out a reference before the
        /// constructor has finished.
        /// </summary>
        private static volatile BoSoftwareUpgrade _instance = null;
        private static object SoftwareUpgradeSync = new object();
        /// <summary>
        /// Only feeds the CheckVersion thread names; Interlocked keeps the numbers distinct when
        /// several callers start checks at once.
        /// </summary>
        private static int _occurence = 0; // counter of occurence of checkVersionAsync

        /// <summary>
        /// Accessor to versionning params
        /// </summary>
        public BoVersionningParamsMgr ParamsMgr { get; private set; }

        /// <summary>
        /// Singleton pattern
        /// </summary>
        internal static BoSoftwareUpgrade Instance
        {
            get
            {
                // First check skips the lock once the singleton exists; the second check inside
                // the lock stops two threads racing past the first from both constructing.
                if (_instance == null)
                {
                    lock (SoftwareUpgradeSync)
                    {
                        if (_instance == null)
                            _instance = new BoSoftwareUpgrade();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Build a new instance of Software Upgrade to be used inside applications with the "using" clause
        /// </summary>
        internal static BoSoftwareUpgrade NewInstance
        {
            // Each read builds a separate object with its own params, manager and mutex handle,
            // unrelated to the singleton.
            get { return new BoSoftwareUpgrade(); }
        }

		/// <summary>
		/// Mutex allowing a synchronous call of ExecUpgradeProcess method 
		/// </summary>
		private Mutex _execUpgradeSyncMutex;

        private Exception _lastException;

        /// <summary>
        /// Load the XML configuration, build the object in file logger, from the specified file:
        /// 
        ///      &lt;log4net>
        ///         &lt;appender name="UdpAppender" type="log4net.Appender.UdpAppender">
        ///             &lt;remoteAddress value="127.0.0.1" />
        ///             &lt;remotePort value="7071" />
        ///             &lt;layout type="log4net.Layout.PatternLayout">
        ///                 &lt;conversionPattern value="%date [%thread] %-5level %logger %message%newline" />
        ///             &lt;/layout>
        ///         &lt;/appender>
        ///         &lt;root>
        ///             &lt;level value="INFO" />
        ///             &lt;appender-ref ref="UdpAppender" />
        ///         &lt;/root>
        ///     &lt;/log4net>
        ///     
        /// </summary>
        /// <param name="logConfigFileName">Full file name of XML logger configuration</param>
        /// <returns>true = logger file found and object instanciated, false: no logger file found</returns>
        private bool LoadLogConfig(string logConfigFileName)
        {
            bool loadLog = false;
            if (File.Exists(logConfigFileName))
            {
                XmlConfigurator.Configure(new FileInfo(logConfigFileName));
                loadLog = true;
            }
            return loadLog;
        }

		/// <summary>
		/// Created per instance but only its static GetExceptionFullMessage is used in the shown
		/// code.
		/// </summary>
		ITBservice ITBSvc = new ITBservice();

        private BoSoftwareUpgrade()
        {
            ParamsMgr = new BoVersionningParamsMgr();
            _versionningMgr = new BoVersionningMgr(ParamsMgr);
            // The name includes process name and id, so the mutex only serialises upgrade runs
            // inside this process, across the singleton and every NewInstance object. The Local
            // prefix keeps it in the current session.
            string mutexName = @"Local\" + Process.GetCurrentProcess().ProcessName + "_" + Process.GetCurrentProcess().Id + "_ExecUpgrade";
            _execUpgradeSyncMutex = new Mutex(false, mutexName);

            // Logging is configured only if the config file sits next to the host executable;
            // otherwise log calls go to an unconfigured log4net.
            LoadLogConfig(System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "SoftwareUpgradeLogger.config"));
        }


		/// <summary>
		/// Executes the update process asynchronously. A call back method will be called when version checking
		/// will have ended sucessfully. When you receive the Stat_asynchronous_check_version_launched code, if there's a new version available,
		/// a call back method will be called
		/// </summary>
		/// <param name="onUserDemand">if true the detection is not limited to one per day and no message box is
		/// displayed to the user when he had already benefit from the grace period</param>
		/// <returns></returns>
        public UpdateStatusCode ExecUpgradeProcessEx(bool onUserDemand)
        {
			bool checkVersionOnly = false;
			bool callAsyncIfPat = true;
			int installStatus = -1;
            // false selects the non-waiting launch mode; LaunchAndWaitUpgradeProcess passes true.
            if (ParamsMgr != null) ParamsMgr.SetLaunchMode(false);
			return RunUpgradeProcess(onUserDemand, checkVersionOnly, callAsyncIfPat, out installStatus);
        }

		/// <summary>
		/// Executes the update process. The function return when the upgrade has been downloaded and launched or when no upgrade
		/// has been found. If the function returns UpdateStatusCode.Stat_waiting_application_termination_to_launch_setup, then
		/// the user must terminate the host application. Use the parameter silent restart at true with ParamsMgr.ParamsSet() method
		/// if you want to restart automaticaly after the upgrade. The upgrade installation starts periodicaly only when the host application
		/// is launched. The exit code is contained in the parameter exitCode when function returns 
		/// </summary>
		/// <param name="onUserDemand">if true the detection is not limited to one per day and no message box is
		/// displayed to the user when he had already benefit from the grace period</param>
		/// <returns></returns>
        public UpdateStatusCode LaunchAndWaitUpgradeProcess(bool onUserDemand, out int installStatus)
        {
			bool checkVersionOnly = false;
			bool callAsyncIfPat = true;
			installStatus = -1;
            if (ParamsMgr != null) ParamsMgr.SetLaunchMode(true);
			return RunUpgradeProcess(onUserDemand, checkVersionOnly, callAsyncIfPat, out installStatus);
        }

		/// <summary>
		/// Executes the Update process. This is a synchronous method call.
		/// </summary>
		/// <param name="onUserDemand">if true the detection is not limited to one per day and no message box is
		/// displayed to the user when he had already benefit from the grace period</param>
		/// <param name="checkVersionOnly">if true only the version is checked, no download</param>
		/// <param name="newStatusCode">If true, then use all specified UpdateStatusCode(s)</param>
		/// <returns></returns>
		private UpdateStatusCode RunUpgradeProcess(bool onUserDemand, bool checkVersionOnly, bool newStatusCode, out int exitCode)
        {
            // Stays Stat_no_error when the parameters are invalid, since neither branch below then
            // runs.
            UpdateStatusCode updateStatusCode = UpdateStatusCode.Stat_no_error;

            _lastException = null;
            LastExceptionMessage = String.Empty;
            
            // Runs before the parameter check, so a registration mismatch resets detection dates
            // even when the run then does nothing.
            SetUpdateExpirationFlags();

			exitCode = -1; // Default exit code is unsuccessful.

			try
			{
				if (ParamsMgr.CheckParamValidity())
				{
					// A forced check, a user request, or a newer version already known runs
					// synchronously; otherwise the else branch only starts a background check.
					if (checkVersionOnly || onUserDemand || _versionningMgr.NewSoftwareVersionAvailable ||
						_versionningMgr.NewFileUpgradeAvailable)
					{
                        // Zero timeout means a second concurrent run fails at once instead of
                        // queuing behind the first.
                        int timeOutInMs = 0;
                        if (_execUpgradeSyncMutex.WaitOne(timeOutInMs))
                        {
							try
							{
								updateStatusCode = _versionningMgr.CheckVersion();
								// The manager may report an error through LastException while
								// still returning a status code, so it is copied after each call.
								_lastException = _versionningMgr.LastException;

                                if (!checkVersionOnly)
								{
                                    // Only these two found statuses lead to download and install;
                                    // any other status from CheckVersion is returned as is.
                                    if (updateStatusCode == UpdateStatusCode.Stat_last_upgrade_found_on_server ||
                                        updateStatusCode == UpdateStatusCode.Stat_last_file_upgrade_found_on_server)
                                    {
                                        updateStatusCode = _versionningMgr.UpdateSoftware(onUserDemand, newStatusCode, out exitCode);
                                        _lastException = _versionningMgr.LastException;
                                    }

                                    if (updateStatusCode == UpdateStatusCode.Stat_version_is_up_to_date)
                                    {
                                        if (onUserDemand)
                                        {
                                            
                                            // The box appears only for user-requested runs outside
                                            // silent mode; the log line below is written either
                                            // way.
                                            if (ParamsMgr.IsSilentMode() == false) {
                                  
                                                MessageBox.Show("The current version of the software is up to date", "Software Upgrade", MessageBoxButtons.OK,
                                                                MessageBoxIcon.Information);                                            
                                            
                                            }

                                            SupgdLogger.FileLogger.Info("The current version of the software is up to date !");
                                        }
                                    }
                                }
							}
							catch (BoVersionningException customEx)
							{
								_lastException = customEx;
								updateStatusCode = customEx.StatusCode;
							}
							catch (Exception ex)
							{
                                SupgdLogger.FileLogger.Error("Error while executing the upgrade process.\r\nGeneral exception raised: " + ITBservice.GetExceptionFullMessage(ex));
								_lastException = ex;
								updateStatusCode = UpdateStatusCode.Err_General_Exception_Raised;
							}
                            finally
							{
                                // Released in finally so a throwing check or update cannot leave
                                // later calls failing with already_running.
                                _execUpgradeSyncMutex.ReleaseMutex();
							}
                        }
						else
						{
							updateStatusCode = UpdateStatusCode.Err_Sync_ExecUpgradeProcess_already_running;
							// Thrown so the outer catch records it in _lastException and
							// LastExceptionMessage like any other failure.
							throw new BoVersionningException(updateStatusCode);
						}
					}
					else
					{
						// Background thread, so a pending check never keeps the host process
						// alive; its outcome reaches the caller through a callback, not this
						// return value.
						Thread checkVersionThread = new Thread(new ThreadStart(_versionningMgr.CheckVersionAsync)) { IsBackground = true };
						Interlocked.Increment(ref _occurence);
						checkVersionThread.Name = "CheckVersion" + _occurence;
						checkVersionThread.Start();
						updateStatusCode = UpdateStatusCode.Stat_asynchronous_check_version_launched;
					}
				}
			}
			catch (BoVersionningException bovEx)
			{
				_lastException = bovEx;
				updateStatusCode = bovEx.StatusCode;
			}
			catch (Exception ex)
			{
				_lastException = ex;
				updateStatusCode = UpdateStatusCode.Err_General_Exception_Raised;
			}

            if (_lastException != null)
            {
                Exception lastException = _lastException;
                // Walks to the innermost exception: the message and any BoVersionningException
                // status found deepest in the chain win over the outer ones.
                while (lastException != null)
                {
                    LastExceptionMessage = lastException.Message;
                    if (lastException is BoVersionningException)
                    {
                        updateStatusCode = ((BoVersionningException)lastException).StatusCode;
                    }
                    lastException = lastException.InnerException;
                }

                SupgdLogger.FileLogger.Error("Error while executing the upgrade process. Last exception raised: " + LastExceptionMessage);
            }

            return updateStatusCode;
        }

        /// <summary>
        /// This method create the flags telling the time of next software update detection
        /// </summary>
        private void SetUpdateExpirationFlags()
        {
            // Récupérer les infos des fichiers Registration.xml et UserApp.xml
            string registrationFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Installer\Products\{D8E170C94BA74CFEAD0A070F002CE3C0}", ParamsMgr.GetCompanyName(), ParamsMgr.GetProductName() , "Registration.xml");

            // Every failure here is logged and swallowed so the upgrade run goes on regardless.
            try
            {
                var regApp = RegisteredApp.Read(registrationFilePath);
                // If the stored company or product differs case-insensitively, the file is
                // rewritten for this app and detection dates reset.
                if (regApp.CompanyName.Equals(this.ParamsMgr.GetCompanyName(), StringComparison.InvariantCultureIgnoreCase) == false ||
                    regApp.ProductName.Equals(this.ParamsMgr.GetProductName(), StringComparison.InvariantCultureIgnoreCase) == false)
                {
                    // Si le nom de l'app, et la société ne sont pas les bons, on recrée le fichier Registration.xml
                    regApp = new RegisteredApp()
                    {
                        CompanyName = this.ParamsMgr.GetCompanyName(),
                        ProductName = this.ParamsMgr.GetProductName(),
                        UserName = WindowsIdentity.GetCurrent().Name.ToUpperInvariant(),
                        RegistrationDate = DateTime.Now.ToString(CultureInfo.InvariantCulture)
                    };
                    RegisteredApp.Write(regApp, registrationFilePath);

                    // Si les apps sont différentes, il faut réinitialiser les flags de détection des versions dans le fichier UserApp.xml
                    this.InitUpdateDetectionDate();
                }
            }
            catch (Exception ex)
            {
                SupgdLogger.FileLogger.Error("Error while initializing " + this.ParamsMgr.GetCompanyName() + " software detection dates.\r\nException raised: " + ITBservice.GetExceptionFullMessage(ex));
            }
        }

        /// <summary>
        /// Init dates of updates detection.
        /// </summary>
        private void InitUpdateDetectionDate()
        {
            var userApp = new UserAppVersions(this.ParamsMgr.GetCompanyName(), this.ParamsMgr.GetProductName());
            userApp.Read();
            
            // DateTime.MinValue in invariant culture marks that no update has been detected yet.
            userApp.LastUpdateDetectedOn = DateTime.MinValue.ToString(CultureInfo.InvariantCulture);
            userApp.LastFileUpgradeDetectedOn = DateTime.MinValue.ToString(CultureInfo.InvariantCulture);
            
            userApp.Write();
        }


		/// <summary>
		/// Get the new version availability
		/// </summary>
		/// <param name="remainingDaysBeforeExpiration">remaining days before the grace period expires</param>
		/// <returns>Current or new version if available</returns>
		public UpdateStatusCode GetVersionStatus(out int remainingDaysBeforeExpiration)
		{
			remainingDaysBeforeExpiration = 0;
			bool onUserDemand = false;
			bool checkVersionOnly = true;
			bool callAsyncIfPat = true;
			int exitCode = -1;
			// checkVersionOnly true means no download or install happens from here.
			UpdateStatusCode versionAvailability = RunUpgradeProcess(onUserDemand, checkVersionOnly, callAsyncIfPat, out exitCode);

		    // Read after the check so dates just recorded by it are used.
		    var userApp = new UserAppVersions(this.ParamsMgr.GetCompanyName(), this.ParamsMgr.GetProductName());
		    userApp.Read();

			switch (versionAvailability)
			{
			    case UpdateStatusCode.Stat_last_upgrade_found_on_server:
			        // Grace days count from the detection date matching the kind of upgrade found:
			        // full upgrade here, file upgrade below.
			        remainingDaysBeforeExpiration = _versionningMgr.GetRemainingDaysBeforeExpiration(userApp.LastUpdateDetectedOn);
			        break;

			    case UpdateStatusCode.Stat_last_file_upgrade_found_on_server:
			        remainingDaysBeforeExpiration = _versionningMgr.GetRemainingDaysBeforeExpiration(userApp.LastFileUpgradeDetectedOn);
			        break;

			    default:
			        // Zero for every other status, errors and an asynchronous launch included.
			        remainingDaysBeforeExpiration = 0;
			        break;
			}

			return versionAvailability;
		}


		/// <summary>
		/// Get the new version availability
		/// </summary>
		/// <returns>Staus</returns>
		public UpdateStatusCode VersionStatus()
		{
			bool onUserDemand = false;
			bool checkVersionOnly = true;
			// Unlike GetVersionStatus, passes false for the status-code flag and returns no
			// remaining days.
			bool callAsyncIfPat = false;
			int exitCode = -1;
			return RunUpgradeProcess(onUserDemand, checkVersionOnly, callAsyncIfPat, out exitCode);
		}

	}
}

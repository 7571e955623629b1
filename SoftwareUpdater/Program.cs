/*
 * Entry point of the updater. It reads twelve command-line arguments, checks the format of the
 * three version strings, and starts a message loop on a CustomAppContext. On the first idle event
 * it blocks, polling every 500 ms until the process whose id came in argument 1 no longer exists,
 * then runs the file or version upgrade, which sets the exit code and ends the loop. Argument
 * errors are logged and end the program before the loop starts.
 */
#region Using Directives

using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Ionic.Zip;
using log4net.Config;
using SoftwareUpdater.Enums;
using SoftwareUpdater.Logging;

#endregion

namespace SoftwareUpdater
{
    internal static class Program
    {
        /// <summary>
        /// Created in Main and used by OnMaintProcessExited once the watched process is gone.
        /// </summary>
        private static CustomAppContext customAppCxt;

        #region Arguments

        /// <summary>
        /// Argument 5: 0 selects the file upgrade, and any other number selects the version
        /// upgrade.
        /// </summary>
        private static bool isFileUpgrade = true;

        /// <summary>
        /// Id of the process to wait for, taken from argument 1.
        /// </summary>
        private static int upgradedProcessId;

        private static string appInstallationPath;

        private static string folderPath;

        private static string programCurrentVersion;
        
        private static string userPatchCurrentVersion;

        private static string businessPatchCurrentVersion;

        private static string companyName;

        private static string product;

        private static string versionFileName;

        private static bool businessPatchOnly = false;

        /// <summary>
        /// Argument 12: 1 turns this on.
        /// </summary>
        private static bool isAsyncMode = false;
        #endregion

        [STAThread]
        private static void Main()
        {
            // Logging is configured first so the argument logs below reach the configured
            // appenders; Main continues whether or not the config file exists.
            LoadLogConfig(Path.Combine(Application.StartupPath, "SoftwareUpdaterLogger.config"));
            // GetCommandLineArgs puts the executable at index 0, so the arguments use indexes 1 to
            // 12. With fewer arguments, IndexOutOfRangeException is thrown and handled by the
            // generic catch.
            var argument = Environment.GetCommandLineArgs();
            var regVersionNoPatch = new Regex(@"^\d+\.\d+\.\d+\.\d+$");
            var regExtVersion = new Regex(@"^\d+\.\d+\.\d+\.\d+\.\d+$");

            try
            {
                SupdtLogger.FileLogger.Info("args[1]) = " + argument[1]);
                SupdtLogger.FileLogger.Info("args[2]) = " + argument[2]);
                SupdtLogger.FileLogger.Info("args[3]) = " + argument[3]);
                SupdtLogger.FileLogger.Info("args[4]) = " + argument[4]);
                SupdtLogger.FileLogger.Info("args[5]) = " + argument[5]);
                SupdtLogger.FileLogger.Info("args[6]) = " + argument[6]);
                SupdtLogger.FileLogger.Info("args[7]) = " + argument[7]);
                SupdtLogger.FileLogger.Info("args[8]) = " + argument[8]);
                SupdtLogger.FileLogger.Info("args[9]) = " + argument[9]);
                SupdtLogger.FileLogger.Info("args[10]) = " + argument[10]);
                SupdtLogger.FileLogger.Info("args[11]) = " + argument[11]);
                SupdtLogger.FileLogger.Info("args[12]) = " + argument[12]);

                upgradedProcessId = int.Parse(argument[1]);
                appInstallationPath = argument[2];
                folderPath = argument[3];
                versionFileName = argument[4];
                // int.Parse and bool.Parse throw FormatException on bad text, which also ends in
                // the generic catch. bool.Parse accepts True or False in any case.
                isFileUpgrade = int.Parse(argument[5]) == 0;
                programCurrentVersion = argument[6];
                userPatchCurrentVersion = argument[7];
                businessPatchCurrentVersion = argument[8];
                companyName = argument[9];
                product = argument[10];
                businessPatchOnly = bool.Parse(argument[11]);
                isAsyncMode = int.Parse(argument[12]) == 1;

                SupdtLogger.FileLogger.Info("Process id = " + upgradedProcessId);
                SupdtLogger.FileLogger.Info("folderPath = " + folderPath);
                SupdtLogger.FileLogger.Info("versionFileName = " + versionFileName);
                SupdtLogger.FileLogger.Info("IsFileUpgrade = " + isFileUpgrade);
                SupdtLogger.FileLogger.Info("programCurrentVersion = " + programCurrentVersion);
                SupdtLogger.FileLogger.Info("userPatchCurrentVersion = " + userPatchCurrentVersion);
                SupdtLogger.FileLogger.Info("businessPatchCurrentVersion = " + businessPatchCurrentVersion);
                SupdtLogger.FileLogger.Info("companyName = " + companyName);
                SupdtLogger.FileLogger.Info("product = " + product);
                SupdtLogger.FileLogger.Info("businessPatchOnly = " + businessPatchOnly);
                SupdtLogger.FileLogger.Info("isAsyncMode = " + isAsyncMode);
                // Uses the same patterns as ExtendedAppVersion, so strings that pass here also
                // pass its format check.
                if (!(regExtVersion.IsMatch(programCurrentVersion) || regVersionNoPatch.IsMatch(programCurrentVersion)))
                {
                    throw new ArgumentException(
                        "programCurrentVersion format error: Bad version format. Must be (Major).(minor).(build).(prototype).(patch)");
                }
                if (!(regExtVersion.IsMatch(userPatchCurrentVersion) || regVersionNoPatch.IsMatch(userPatchCurrentVersion)))
                {
                    throw new ArgumentException(
                        "userPatchCurrentVersion format error: Bad version format. Must be (Major).(minor).(build).(prototype).(patch)");
                }
                if (!(regExtVersion.IsMatch(businessPatchCurrentVersion) || regVersionNoPatch.IsMatch(businessPatchCurrentVersion)))
                {
                    throw new ArgumentException(
                        "businessPatchCurrentVersion format error: Bad version format. Must be (Major).(minor).(build).(prototype).(patch)");
                }
            }
            catch (ArgumentException ex)
            {
                // Nothing has run yet; returning without Application.Run leaves
                // Environment.ExitCode untouched.
                SupdtLogger.FileLogger.Info(ex.Message);
                Application.ExitThread();
                return;
            }
            catch (Exception)
            {
                SupdtLogger.FileLogger.Info("An error occured while parsing Application parameters");
                Application.ExitThread();
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // RootInstallPath comes from argument 2 and is read only by file upgrades.
            customAppCxt = new CustomAppContext(folderPath, product, companyName, programCurrentVersion,
                                                userPatchCurrentVersion, businessPatchCurrentVersion,
                                                businessPatchOnly, versionFileName, isAsyncMode) { RootInstallPath = appInstallationPath };



            // Idle is raised once Application.Run's loop is processing messages, and this starts
            // the wait for the watched process.
            Application.Idle += Application_Idle;
            Application.ApplicationExit += Application_ApplicationExit;

            Application.Run(customAppCxt);
        }


        /// <summary>
        /// Detaches both static handlers when the application exits.
        /// </summary>
        private static void Application_ApplicationExit(object sender, EventArgs e)
        {
            Application.Idle -= Application_Idle;
            Application.ApplicationExit -= Application_ApplicationExit;
        }

        /// <summary>
        /// Runs on the UI thread and blocks it while polling. GetProcessById throws rather than
        /// returning null, so the loop ends only through an exception.
        /// </summary>
        private static void Application_Idle(object sender, EventArgs e)
        {
            try
            {
                // Each lookup is released: Mono keeps finding an ended process while an earlier
                // lookup of it is still held.
                Process upgradedProcess;
                while ((upgradedProcess = Process.GetProcessById(upgradedProcessId)) != null)
                {
                    upgradedProcess.Dispose();
                    Thread.Sleep(500);

                }
            }
            catch (ArgumentException ex)
            {
                // ArgumentException means no process with that id is running, which is taken to
                // mean the watched process has exited.
                SupdtLogger.FileLogger.Info("Process " + upgradedProcessId + " terminated : " + ex.Message);
                OnMaintProcessExited();

            }
            catch (InvalidOperationException ex)
            {
                // Any other lookup failure ends the loop without upgrading, and the exit code is
                // not set.
                SupdtLogger.FileLogger.Error("GetProcessById(" + upgradedProcessId + ") Error : " + ex.Message);
                Application.ExitThread();
            }
        }

        private static void OnMaintProcessExited()
        {
            
            // Must detach first: the upgrade shows modal forms whose nested loops raise Idle
            // again, which would otherwise restart the wait.
            Application.Idle -= Application_Idle;
            SupdtLogger.FileLogger.Info("OnMaintProcessExited");
            // In both branches, LaunchUpgrade sets the exit code and ends the message loop.
            if (isFileUpgrade)
            {
                customAppCxt.LaunchUpgrade(UpgradeModes.Files);
            }
            else
            {
                customAppCxt.LaunchUpgrade(UpgradeModes.Version);
            }
            
        }

        /// <summary>
        /// Returns false without configuring log4net when the file is missing.
        /// </summary>
        private static bool LoadLogConfig(string logConfigFileName)
        {
            if (!File.Exists(logConfigFileName)) return false;
            XmlConfigurator.Configure(new FileInfo(logConfigFileName));

            return true;
        }
    }
}

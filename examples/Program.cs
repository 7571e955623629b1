/*
 * Reads the command line, picks one of three jobs and runs it against an AppMgr registered under a
 * fixed application name. The jobs are checking for or installing upgrades, building a report
 * configuration and opening the report window, and sending stored reports. Each job first stores
 * its settings in the AppMgr and then passes that object to the library call that needs them. Any
 * other argument shape prints the usage lines and returns exit code 1, and a handled command
 * returns 0.
 */
using System;
using System.IO;
using SoftwareUpgrade.BusinessObject.Upgrade;
using TrackerData;
using ValneTia;

namespace Example
{
    /// <summary>
    /// Example host application: starts the library jobs as a host calls them. It runs from its own
    /// folder, with SoftwareUpdater.exe and ReportBuilder.exe beside it.
    /// </summary>
    static class Program
    {
        private const string ApplicationName = "ExampleApp";
        private const string CompanyName = "ExampleCompany";
        private const string ProductName = "ExampleProduct";
        private const string VersionsFileName = "Versions.xml";
        private const string UrlFileName = "url.xml";
        private const string BaseConfigFileName = "TrackerConfig.xml";

        static int Main(string[] args)
        {
            var appMgr = new AppMgr();
            // The setters used below act on the application named here; AppMgrTests shows that
            // they return false while no name is set.
            appMgr.ApplicationSet(ApplicationName);

            // check and upgrade need at least three arguments. Any further ones are flags such as
            // wait and silent, which may appear in any order after the server argument.
            if (args.Length >= 3 && (args[0] == "check" || args[0] == "upgrade"))
                Upgrade(appMgr, args);
            else if (args.Length == 5 && args[0] == "report")
                Report(appMgr, args[1], args[2], args[3], args[4]);
            else if (args.Length == 2 && args[0] == "send")
                Send(appMgr, args[1]);
            else
            {
                Console.WriteLine("Example.exe check <version> <server URL|folder>");
                Console.WriteLine("Example.exe upgrade <version> <server URL|folder> [wait] [silent]");
                Console.WriteLine("Example.exe report <tracker folder> <version> <user name> <user email>");
                Console.WriteLine("Example.exe send <tracker folder>");
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Checks the server or the folder for a new version or patches, and upgrades on request.
        /// </summary>
        static void Upgrade(AppMgr appMgr, string[] args)
        {
            ISoftwareUpgrade upgrade = new BoSoftwareUpgradeFactory().GetInstance();
            upgrade.ParamsMgr.SetCompanyName(CompanyName);
            upgrade.ParamsMgr.SetProductName(ProductName);
            upgrade.ParamsMgr.SetProductVersion(args[1]);
            upgrade.ParamsMgr.SetProductInstallFolder(AppDomain.CurrentDomain.BaseDirectory);
            // A URL is stored in the AppMgr, and the AppMgr is then handed over as the replication
            // instance. Anything else is treated as a folder, which is added as a site together
            // with the versions file name.
            if (args[2].StartsWith("http://") || args[2].StartsWith("https://"))
            {
                appMgr.SoftwareUpgradeSet(args[2], string.Empty, string.Empty, VersionsFileName);
                upgrade.ParamsMgr.SetReplicationInstance(appMgr);
            }
            else
            {
                upgrade.ParamsMgr.AddWebSite(args[2]);
                upgrade.ParamsMgr.SetVersionFileName(VersionsFileName);
            }
            // IndexOf > 2 counts the flag only after the three fixed arguments, so a version or
            // folder literally named silent does not turn it on. IndexOf gives -1 when the flag is
            // absent.
            upgrade.ParamsMgr.SetIsSilentMode(Array.IndexOf(args, "silent") > 2);

            UpdateStatusCode status;
            // check only reports the status and the remaining days. upgrade with wait also reports
            // an install status. Plain upgrade reports only the status.
            if (args[0] == "check")
            {
                int remainingDays;
                status = upgrade.GetVersionStatus(out remainingDays);
                Console.WriteLine("Remaining days: " + remainingDays);
            }
            else if (Array.IndexOf(args, "wait") > 2)
            {
                int installStatus;
                status = upgrade.LaunchAndWaitUpgradeProcess(true, out installStatus);
                Console.WriteLine("Install status: " + installStatus);
            }
            else
                status = upgrade.ExecUpgradeProcessEx(true);
            Console.WriteLine("Status: " + status);
            Console.WriteLine("Last exception: " + upgrade.LastExceptionMessage);
        }

        /// <summary>
        /// Creates the report configuration from the base one and opens the report window.
        /// </summary>
        static void Report(AppMgr appMgr, string trackerFolder, string version, string userName, string userEmail)
        {
            appMgr.RemoteTrackerSet(trackerFolder, UrlFileName);
            // The configuration starts from the base file beside the executable, and the caller's
            // version and user details are set on it before it is saved.
            var trackerData = new clsTrackerData(clsTrackerData.ActionType.CreateConfig, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, BaseConfigFileName));
            trackerData.CallingSoftwareVersion = version;
            trackerData.UserName = userName;
            trackerData.UserEmail = userEmail;
            // For example ExampleApp_TrackerConfig.xml in the temp folder. ReportBuilder is given
            // this same path.
            string configFileName = Path.Combine(Path.GetTempPath(), ApplicationName + "_" + BaseConfigFileName);
            Console.WriteLine("Configuration saved: " + trackerData.Save(configFileName));
            Console.WriteLine("ReportBuilder process: " + trackerData.RunReportBuilderEx(configFileName, appMgr));
        }

        /// <summary>
        /// Sends the reports not sent yet to the tracker server named in the url file.
        /// </summary>
        static void Send(AppMgr appMgr, string trackerFolder)
        {
            appMgr.RemoteTrackerSet(trackerFolder, UrlFileName);
            var reportsMgr = new clsReportsMgr(appMgr.GetReportFolder());
            Console.WriteLine("Connected to Internet: " + reportsMgr.ConnectedToInternet());
            int sent = 0;
            // Each report folder is tried on the url file's connections in order. At the first
            // connection where the post and every upload succeed, the folder is deleted and no
            // further connections are tried.
            foreach (string reportFolder in reportsMgr.ReportFolderNames())
            {
                var report = new clsTrackerData(clsTrackerData.ActionType.SendReport, Path.Combine(reportFolder, clsConfig.ReportShortFileName));
                foreach (clsConnection connection in report.GetConnections(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, UrlFileName)))
                {
                    string response;
                    bool done = reportsMgr.Post(connection, report.ReportRequestParameters, out response);
                    Console.WriteLine("Post to " + connection.Url + ": " + response);
                    foreach (clsFile file in report.GetFiles())
                    {
                        // Once any step fails, &= keeps done false, but the later files are still
                        // uploaded and logged.
                        done &= reportsMgr.Upload(connection, Path.Combine(reportFolder, file.Name), report.UploadTimout, out response);
                        Console.WriteLine("Upload of " + file.Name + ": " + response);
                    }
                    if (done)
                    {
                        reportsMgr.DeleteReport(reportFolder);
                        sent++;
                        break;
                    }
                }
            }
            Console.WriteLine(sent + " report(s) sent, " + reportsMgr.NbNotSentReports() + " left.");
        }
    }
}

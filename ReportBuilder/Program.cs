/*
 * Starts the report builder window. It configures log4net from a file beside the executable, when
 * that file exists. It reads the config file path and the calling application name from the first
 * two arguments, then runs ReportBuiderForm with an AppMgr set to that name. With fewer than two
 * arguments the name stays empty, so an error is logged and no window opens.
 */
using System;
using System.Windows.Forms;
using TrackerData.Logging;
using log4net.Config;
using System.IO;
using ValneTia;

namespace ReportBuilder
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        /// 
        [STAThread]
        static void Main(string[] args)   
        {
            //load logger for HW-7602
            LoadLogConfig(Path.Combine(Application.StartupPath, "TrackerDataLogger.config"));

            // Both calls must run before Application.Run creates the first form.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            
            //HW-7814 a shared temp config file may be corrupted if two instances work in parallel
            string configFilename = Path.GetTempPath() + "~TrackerConfig.xml";
            string callingAppName = string.Empty;

            AppMgr appMg = null;
            
            // Arguments after the second are ignored.
            if (args.Length >= 2)
            {
                configFilename = args[0];
                callingAppName = args[1];

                TdataLogger.FileLogger.Info(string.Format("Arguments received:\n\r  - ConfigFileName = \"{0}\"\r\n  - CallingAppName = \"{1}\"", args[0], args[1]));  
            }
            else
	        {
                TdataLogger.FileLogger.Error(string.Format("At least 2 arguments are expected but {0} received. ", args.Length));
	        }

            // This also catches an empty second argument, not only a missing one.
            if (!string.IsNullOrEmpty(callingAppName))
            {
                appMg = new AppMgr();
                appMg.ApplicationSet(callingAppName);
            
                Application.Run(new ReportBuiderForm(configFilename, appMg));
            }
            else
            {
                TdataLogger.FileLogger.Error("CallingAppName parameter is null or Empty.");                
            }
            
        }        

        /// <summary>
        /// A missing file returns false and leaves log4net unconfigured; Main ignores the result.
        /// </summary>
        private static bool LoadLogConfig(string logConfigFileName)
        {
            if (!File.Exists(logConfigFileName))
            {
                return false;
            }

            XmlConfigurator.Configure(new FileInfo(logConfigFileName));
            return true;
        }
    }
}

/*
 * Sets up the shared environment that client code works from: logging from a config file beside
 * the assembly, two named machine-wide mutexes, and an XML configuration file in a data folder
 * under the common application data path. The constructor runs these in order: log configuration,
 * mutex creation, then folder creation and loading of the XML root node. XmlDataRootNode is
 * therefore ready once an instance exists. If the file is missing, a skeleton with an Applications
 * element and explanatory comments is written first. Callers edit the loaded nodes and call
 * ConfigSave to write them back, while static helpers wait on and release the two mutexes through
 * MutexHelper.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Reflection;
using System.Xml;
using System.Security.AccessControl;
using System.Security.Principal;
using ValneTia.Mutexes;
using ValneTia.Logging;
using System.ServiceProcess;

namespace ValneTia
{
    /// <summary>
    /// Class to call from the application clients who want to use upgrade and remote tracker services
    /// </summary>
    public class ITBservice
    {
        /// <summary>
        /// Full path of the configuration XML, set in GetITBserviceAppXmlContent before anything
        /// reads or writes it.
        /// </summary>
        private string _xmlFileName;

        /// <summary>
        /// The Global\ prefix places the mutex in the global kernel namespace, so processes in
        /// different sessions open the same object.
        /// </summary>
        private static string ITBserviceAppXmlMutexName = "Global\\ITBserviceAppXmlMutex";
        /// <summary>
        /// Static, so there is one Mutex object per process; it stays null until the first instance
        /// is constructed.
        /// </summary>
        private static Mutex ITBserviceAppXmlMutex;

        private static string NotificationServiceMutexName = "Global\\NotificationServiceMutex";
        private static Mutex NotificationServiceMutex;

        /// <summary>
        /// Passes the shared mutex and its name to MutexHelper.WaitMutex and returns its result;
        /// until an instance has been constructed the mutex passed is null.
        /// </summary>
        public static bool GetITBserviceAppXmlMutex(int timeToWait)
        {
            return MutexHelper.WaitMutex(ITBserviceAppXmlMutex, timeToWait, ITBserviceAppXmlMutexName);
        }
        public static void ReleaseITBserviceAppXmlMutex()
        {
            MutexHelper.ReleasetMutex(ITBserviceAppXmlMutex, ITBserviceAppXmlMutexName);
        }

        public static bool GetNotificationServiceMutex(int timeToWait)
        {
            return MutexHelper.WaitMutex(NotificationServiceMutex, timeToWait, NotificationServiceMutexName);
        }
        public static void ReleaseNotificationServiceMutex()
        {
            MutexHelper.ReleasetMutex(NotificationServiceMutex, NotificationServiceMutexName);
        }

        /// <summary>
        /// Joins the messages of the exception and of each nested InnerException with CRLF,
        /// outermost first; an outer "A" wrapping "B" gives "A\r\nB". Ex must not be null.
        /// </summary>
        public static string GetExceptionFullMessage(Exception Ex)
        {
            string Result = Ex.Message;
            AddInnerExceptionMessage(ref Result, Ex);
            return Result;
        }
        /// <summary>
        /// Recursion stops at the first exception whose InnerException is null; ref lets every
        /// level append to the same string.
        /// </summary>
        private static void AddInnerExceptionMessage(ref string Message, Exception Ex)
        {
            if (Ex.InnerException != null)
            {
                Message += "\r\n" + Ex.InnerException.Message;
                AddInnerExceptionMessage(ref Message, Ex.InnerException);
            }
        }

        public XmlNode XmlDataRootNode { get; private set; }
        public string DataFolderName { get; private set; }
        public string DataParentFolderName { get; private set; }

        public ITBservice()
        {
            // Init ITBsvcLogger
            var applicationPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // A missing config file is skipped silently, which leaves log4net unconfigured.
            LoadLogConfig(Path.Combine(applicationPath, "ValneTiaLogger.config"));

            // The mutexes are shared by every instance: a second one keeps those already created.
            if (ITBserviceAppXmlMutex == null)
                ITBserviceAppXmlMutex = CreateGlobalMutex(ITBserviceAppXmlMutexName);
            if (NotificationServiceMutex == null)
                NotificationServiceMutex = CreateGlobalMutex(NotificationServiceMutexName);
            GetITBserviceAppXmlContent();
        }

        /// <summary>
        /// Grants the Everyone (World) SID full control so processes under other accounts can open
        /// the same named mutex. It is not initially owned, and createdNew is ignored, so an
        /// existing mutex of that name is opened rather than causing a failure.
        /// </summary>
        private Mutex CreateGlobalMutex(string mutexName)
        {
            bool createdNew;
            MutexAccessRule allowEveryoneRule = new MutexAccessRule(
                    new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                    MutexRights.FullControl,
                    AccessControlType.Allow);
            MutexSecurity securitySettings = new MutexSecurity();
            securitySettings.AddAccessRule(allowEveryoneRule);
            return new Mutex(false, mutexName, out createdNew, securitySettings);
        }

        /// <summary>
        /// Configure log4net logger 
        /// </summary>
        /// <param name="logConfigFileName">log4net .config file</param>
        private bool LoadLogConfig(string logConfigFileName)
        {
            // Returns false when the file is absent; the constructor ignores the return value.
            if (!File.Exists(logConfigFileName))
                return false;
            log4net.Config.XmlConfigurator.Configure(new System.IO.FileInfo(logConfigFileName));
            return true;
        }

        private void GetITBserviceAppXmlContent()
        {
            // Get common data folder name
            // If folder not found, it is created under Common Application Data path + \[CompanyName]\[SoftName]
            DataParentFolderName = GetDataParentFolderName();
            DataFolderName = GetDataFolderName();
            // With DataFolderName ending in \ITBserviceApp this gives
            // ...\ITBserviceApp\ITBserviceApp.xml.
            _xmlFileName = string.Format(@"{0}\{1}.{2}", DataFolderName, Constants.SoftName, "xml");
            
            if (!File.Exists(_xmlFileName))
            {
                CreateITBserviceXmlFile();
            }
            // May be null when the file holds invalid XML or lacks the root element; both cases
            // are logged rather than thrown.
            XmlDataRootNode = GetXmlDataRootNode();
        }

        private XmlNode GetXmlDataRootNode()
        {
            XmlNode ConfigXmlDataRoot = null;
            XmlDocument ConfigXmlDoc = new XmlDocument();
            try
            {
                // Parse and I/O errors are caught, so a broken file yields a null root instead of
                // a failed constructor.
                ConfigXmlDoc.Load(_xmlFileName);
            }
            catch (Exception Ex)
            {
                ITBsvcLogger.FileLogger.Error(string.Format("Configuration file \"{0}\" contains invalid XML data:\r\n{1}", _xmlFileName, GetExceptionFullMessage(Ex)));
                ConfigXmlDoc = null;
            }

            if (ConfigXmlDoc != null)
            {
                // The bare name as XPath selects the document element only when it is named
                // ITBserviceApp.
                ConfigXmlDataRoot = ConfigXmlDoc.SelectSingleNode(Constants.SoftName);
                if (ConfigXmlDataRoot == null)
                {
                    ITBsvcLogger.FileLogger.Error(string.Format("Can't find root node \"{0}\" in configuration file \"{1}\"", Constants.SoftName, _xmlFileName));
                }
            }
            return ConfigXmlDataRoot;
        }

        /// <summary>
        /// Only called when the file does not exist. It builds the root element with a comment,
        /// then an empty Applications element with its own comment, and saves.
        /// </summary>
        private void CreateITBserviceXmlFile()
        {
            XmlDocument ConfigXmlDoc = new XmlDocument();
            ITBsvcLogger.FileLogger.Warn(string.Format("Can't find Configuration file \"{0}\", a new one with default values is going to be created", _xmlFileName));
            
            XmlNode Root = ConfigXmlDoc.CreateElement(Constants.SoftName);
            ConfigXmlDoc.AppendChild(Root);
            AddComment(Root, Constants.xmlRootComment);                        

            XmlNode ApplicationsNode = null;
            ApplicationsNode = ConfigXmlDoc.CreateElement(Constants.xmlApplications);
            Root.AppendChild(ApplicationsNode);
            AddComment(ApplicationsNode, Constants.xmlApplicationsComment);
            
            ConfigXmlDoc.Save(_xmlFileName);
        }
        private string GetDataParentFolderName()
        {
            string Result = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CymeVo");
            if (!Directory.Exists(Result))
            {
                Directory.CreateDirectory(Result);
            }
            return Result;
        }
        private string GetDataFolderName()
        {
            // Calls GetDataParentFolderName again, so the parent is created if needed before the
            // child.
            string Result = Path.Combine(GetDataParentFolderName(), Constants.SoftName);
            if (!Directory.Exists(Result))
            {
                Directory.CreateDirectory(Result);
            }
            return Result;
        }
        /// <summary>
        /// Returns null for a null, empty or whitespace name. Otherwise it trims the name, creates
        /// DataFolderName\ReplicatedServerData\name when absent, and returns it; " App1 " gives
        /// ...\ReplicatedServerData\App1.
        /// </summary>
        public string GetReplicatedDataFolderPath(string AppliName)
        {
            string Result = null;
            if (AppliName != null && AppliName.Trim().Length > 0)
            {
                Result = Path.Combine(DataFolderName,
                    Constants.ReplicatedDataFolderPath, AppliName.Trim());
                if (!Directory.Exists(Result))
                {
                    Directory.CreateDirectory(Result);
                }
            }
            return Result;
        }

        /// <summary>
        /// Appends the Service subfolder to the per-application path and creates it; a null result
        /// from an invalid name passes straight through.
        /// </summary>
        public string GetReplicatedNotificationFolderPath(string AppliName)
        {
            var result = GetReplicatedDataFolderPath(AppliName);

            if (result != null)
            {
                result = Path.Combine(result, Constants.NotificationFolderPath);
                if (!Directory.Exists(result))
                {
                    Directory.CreateDirectory(result);
                }
            }
            return result;
        }
        /// <summary>
        /// Removes every CR, LF and double quote anywhere in the string, then trims outer
        /// whitespace; "\"a b\"\r\n" gives "a b". Throws on null.
        /// </summary>
        public string MyTrim(string Buf)
        {
            return Buf.Replace("\r", "").Replace("\n", "").Replace("\"", "").Trim();
        }

        /// <summary>
        /// Saves the whole owner document of the loaded root, so edits made through XmlDataRootNode
        /// are persisted; does nothing when loading failed.
        /// </summary>
        public void ConfigSave()
        {
            XmlNode RootNode = XmlDataRootNode;
            if (RootNode != null)
            {
                RootNode.OwnerDocument.Save(_xmlFileName);
            }
        }

        /// <summary>
        /// Adds an allow rule giving the built-in Users group read and execute on the file.
        /// Existing rules stay, and no inheritance flags apply because the target is a file.
        /// </summary>
        public void GrantAccess(string fileLocalFullPath)
        {
            FileInfo fInfo = new FileInfo(fileLocalFullPath);
            System.Security.AccessControl.FileSecurity fSecurity;
            try
            {
                fSecurity = fInfo.GetAccessControl();
            }
            catch (PlatformNotSupportedException)
            {
                // No file ACLs on this platform: the file keeps its access rights.
                return;
            }
            fSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), FileSystemRights.ReadAndExecute,
                InheritanceFlags.None, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));
            fInfo.SetAccessControl(fSecurity);
        }

        /// <summary>
        /// Depth counted as the number of ancestors, with the XmlDocument counted as one: the root
        /// element gives 1, and Applications gives 2.
        /// </summary>
        private int GetFloorNumber(XmlNode Node)
        {
            return GetFloorNumber(Node, 0);
        }
        private int GetFloorNumber(XmlNode Node, int FloorNumber)
        {
            int Result = FloorNumber;
            XmlNode FatherNode = Node.ParentNode;
            if (FatherNode != null)
            {
                Result++;
                Result = GetFloorNumber(FatherNode, Result);
            }
            return Result;
        }
        private string RegKeyName
        {
            get
            {
                return string.Format("Software\\{0}\\{1}\\", Constants.CompanyName, Constants.SoftName);
            }
        }

        private void AddComment(XmlNode Node, string Comment)
        {
            string SeparatorBuf = "\r\n" + new string('=', 128) + "\r\n";
            // Calculate tabs to draw beautiful XML document
            string Tabs = "";
            // The loop adds two spaces per level, so a node at depth 2 gets four spaces; the depth
            // is recomputed on every iteration.
            for (int i = 0; i < GetFloorNumber(Node); i++)
            {
                Tabs += "  ";
            }

            // Each line break, including those inside the separators, is followed by the indent,
            // so the comment lines up with the node's nesting.
            string CommentBuf = (SeparatorBuf + Comment + SeparatorBuf).Replace("\r\n", "\r\n" + Tabs);
            Node.AppendChild(Node.OwnerDocument.CreateComment(CommentBuf));
        }
    }
}

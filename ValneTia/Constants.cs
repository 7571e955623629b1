/*
 * Holds compile-time constants shared by the program: a registry path, mutex names, scheduling
 * intervals in minutes, the element names and explanatory comments used in the XML configuration
 * file, and folder names plus a download timeout. Because they are const, each value is copied
 * into any assembly that uses it when that assembly is compiled.
 */
namespace ValneTia
{
    public class Constants
    {
        public const string CompanyName = "CymeVo";
        public const string SoftName = "ITBserviceApp";
        /// <summary>
        /// Concatenated at compile time from the two names above into a relative registry path
        /// ending in a backslash, so the hive it sits under is chosen wherever it is opened.
        /// </summary>
        public const string SoftRegKeyName = "Software\\" + Constants.CompanyName + "\\" + Constants.SoftName + "\\";
        public const string SoftDisplayName = "BELSAVEL software upgrades and tracker management";
        public const string SoftDescription = "Download BELSAVEL softwares updates when available, and send tracker requests if found";
        public const string ITBserviceAppXmlMutexName = "ITBserviceAppXmlMutex";
        public const string NotificationServiceMutexName = "NotificationServiceMutex";
        public const int TimeoutMutex = 5000;

        /// <summary>
        /// A 14-digit timestamp pattern running from four-digit year down to seconds with no
        /// separators, so such strings sort in time order when compared as plain text.
        /// </summary>
        public const string regDateFmt = "yyyyMMddHHmmss";
        /// <summary>
        /// Composite format taking two arguments, so formatting it with "A" and "B" gives
        /// "A_B_NextTime".
        /// </summary>
        public const string regNextTimeKeyFmt = "{0}_{1}_NextTime";
        public const int timMinutesBetweenTrackers = 5;
        /// <summary>
        /// Intervals are in minutes: 240 is four hours after a successful upgrade, while a failed
        /// one is retried after 10.
        /// </summary>
        public const int timMinutesBetweenUpgradesIfSuccessful = 240;
        public const int timMinutesBetweenUpgradesIfFailed = 10;
        public const int timMinutesBetweenNotification = 60;

        /// <summary>
        /// Written as an XML comment under the root element when the file is first created;
        /// ITBservice.AddComment indents each line break by nesting depth.
        /// </summary>
        public const string xmlRootComment = "The good place for this file is the folder whose path is given by \"DataFolderName\" property of \"ValneTia.ITBservice\" class.\r\nIf this file missing, the service program creates one with default values.\r\nUnder the <ITBserviceApp> root node, there is one child node:\r\n    - <Applications>: Applications parameters.";
        public const string xmlApplications = "Applications";
        public const string xmlApplicationsComment = "Please don't modify those data manually.\r\nTo insert or update an application, load the \"ValneTia.AppMgr\" class then use the following methods:\r\n    - \"RemoteTrackerSet\" for remote tracker parameters,\r\n    - \"SoftwareUpgradeSet\" for software upgrade parameters.";
        public const string xmlRemoteTracker = "RemoteTracker";
        public const string xmlRemoteTrackerFolderPath = "FolderPath";
        public const string xmlRemoteTrackerUrlFile = "UrlFile";
        public const string xmlSoftwareUpgrade = "SoftwareUpgrade";
        public const string xmlSoftwareUpgradeServerURL = "ServerURL";
        public const string xmlSoftwareUpgradeUser = "User";
        public const string xmlSoftwareUpgradePassword = "Password";
        public const string xmlSoftwareUpgradeVersionsFileName = "VersionsFileName";

        public const string xmlNotificationService = "NotificationService";
        /// <summary>
        /// These reuse the same element names as the software-upgrade children, so the two sets are
        /// told apart only by their parent element.
        /// </summary>
        public const string xmlNotificationServiceServerURL = "ServerURL";
        public const string xmlNotificationServiceUser = "User";
        public const string xmlNotificationServicePassword = "Password";
        public const string xmlNotificationsServiceFileName = "NotificationsFileName";

        /// <summary>
        /// Folder under the data folder that holds one subfolder per application name.
        /// </summary>
        public const string ReplicatedDataFolderPath = "ReplicatedServerData";
        public const string NotificationFolderPath = @"Service";
        /// <summary>
        /// 3600 * 2 gives 7200 seconds, which is two hours.
        /// </summary>
        public const int DownloadTimeoutSeconds = 3600 * 2;
        public const int InteractiveDownloadTimout = 100;
    }
}

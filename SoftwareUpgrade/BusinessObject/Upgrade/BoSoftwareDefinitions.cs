/*
 * Defines the upgrade status codes and the upgrade criticity levels, with lookups that turn them
 * into display text. Status messages live in a private static table that getLogMessage fills once,
 * on its first call, and then reads. Criticity labels sit in a public dictionary that is filled
 * when the type loads. Only Err_ codes get a message; Stat_ codes have no entry.
 */
using System.Collections.Generic;

namespace SoftwareUpgrade.BusinessObject.Upgrade
{
    /// <summary>
    /// Members take implicit values from their position, starting at 0 for Stat_no_error. These
    /// numbers reach COM callers through ISoftwareUpgrade, so inserting a member renumbers every
    /// member after it.
    /// </summary>
    public enum UpdateStatusCode
    {
        Stat_no_error ,                          // idle state
        Stat_version_is_up_to_date,                // software is up to date
        Stat_asynchronous_check_version_launched,  // launch a thread to check version
        Stat_last_upgrade_found_on_server ,        // last major or minor upgrade found
        Stat_waiting_application_termination_to_launch_setup,  // state after call auto update with patchLevel = program or user
        Stat_setup_installation_cancelled,                      // user has cancelled 
        Stat_last_file_upgrade_found_on_server,                 // last file upgrade found
        Stat_patch_installation_cancelled,
        Stat_waiting_application_termination_to_launch_patch_install,
        /// <summary>
        /// The Err_ members start here at value 9, after the nine Stat_ members above.
        /// Stat_terminate_application_grace_period_expired, at the end with value 39, is the one
        /// status placed after them.
        /// </summary>
        Err_General_Exception_Raised,
        Err_Parameter_Missing_WebList,
        Err_Parameter_Invalid_or_Missing_VersionFile,
        Err_unable_to_connect_to_server,
        Err_unable_to_load_file_from_web,
        Err_unable_to_create_patch_list,
        Err_unable_to_create_major_upgrade,
        Err_unable_to_create_minor_upgrade,
        Err_unable_to_download_file,
        Err_unable_to_download_setup_file,
        Err_unable_to_launch_setup_file,
        Err_unable_to_download_launch_setup_file,
        Err_unable_to_download_text_file,
        Err_unable_to_get_file_size_from_server ,
        Err_unable_to_find_last_major_upgrade,
        Err_unable_to_find_last_upgrade,
        Err_load_XmlFile_load_error,
        Err_load_XmlFile_parse_error,
        Err_load_XmlFile_bad_num_version,
        Err_load_XmlFile_parse_major_upgrade_error,
        Err_load_XmlFile_parse_minor_upgrade_error,
        Err_Sync_ExecUpgradeProcess_already_running,  // Synchronous ExecUpgradeProcess() method already running on another thread.
		Err_checking_versions_on_server,
        Err_load_XmlFile_parse_file_upgrade_error,
        Err_unable_to_create_file_upgrade,
        Err_unable_to_find_last_file_upgrade,
        Err_unable_to_download_archive_file,
        Err_unable_to_extract_files_from_zip,
        Err_unable_to_download_unzip_archive_file,
        Err_unable_to_find_file_after_unzip,
		Stat_terminate_application_grace_period_expired
    }

	/// <summary>
	/// Criticity of an upgrade, as carried by BoVersionningUpgradeBase.Criticity; HighlyRecommended
	/// is 0 and Mandatory is 1.
	/// </summary>
	public enum VersionningCriticityLevel
	{
		HighlyRecommended,
		Mandatory
	}

    /// <summary>
    /// Class for log messages : the message are set in method initLogMessageList for information
    /// </summary>
    public class BoSoftwareDefinitions
    {
        /// <summary>
        /// Message table keyed by status code. It stays empty until the first getLogMessage call,
        /// and it also serves as the lock object for that one-time fill.
        /// </summary>
        private static Dictionary<UpdateStatusCode, string> _logMessage = new Dictionary<UpdateStatusCode, string>();

		/// <summary>
		/// Display label for each criticity level, with an entry for both enum members; for
		/// example, HighlyRecommended maps to "Highly Recommended" with a space.
		/// </summary>
		public static Dictionary<VersionningCriticityLevel, string> criticitiesDictionary = new Dictionary<VersionningCriticityLevel, string>()
		{
			{VersionningCriticityLevel.HighlyRecommended, "Highly Recommended"},
			{VersionningCriticityLevel.Mandatory, "Mandatory"}
		};

        /// <summary>
        /// Every member is static, so an instance carries no state of its own.
        /// </summary>
        public BoSoftwareDefinitions() {}

        /// <summary>
        /// Returns the fixed English text for a status code, building the message table on the
        /// first call from any thread.
        /// </summary>
        public static string getLogMessage(UpdateStatusCode statusCode)
        {
            // The check and fill are locked, so a first call on another thread waits for the full table.
            lock (_logMessage)
            {
                // Count is zero only before the first fill. Because initLogMessageList uses Add, a
                // second run would throw on duplicate keys, so this check keeps the fill to
                // exactly one run.
                if (_logMessage.Count == 0) initLogMessageList();
            }

            string logMessage = string.Empty;
            // TryGetValue resets logMessage to null when the code has no entry, so the
            // string.Empty start value never reaches the caller. For example,
            // Stat_version_is_up_to_date returns null.
            _logMessage.TryGetValue(statusCode, out logMessage);
            return logMessage;
        }

        /// <summary>
        /// Registers text for all 30 Err_ codes and for none of the Stat_ codes. It must run only
        /// once, under the lock in getLogMessage, because Add throws on a key that is already
        /// present.
        /// </summary>
        private static void initLogMessageList()
        {
            _logMessage.Add(UpdateStatusCode.Err_General_Exception_Raised, "A general exception has been raised.");
            _logMessage.Add(UpdateStatusCode.Err_Parameter_Missing_WebList, "Missing parameter list of web server");
            _logMessage.Add(UpdateStatusCode.Err_Parameter_Invalid_or_Missing_VersionFile, "Missing parameter version file");
            _logMessage.Add(UpdateStatusCode.Err_unable_to_connect_to_server, "Unable to connect to server.");
            _logMessage.Add(UpdateStatusCode.Err_unable_to_load_file_from_web, "Unable to load file from Web server.");
            _logMessage.Add(UpdateStatusCode.Err_unable_to_create_patch_list, "Unable to create patch list");
            _logMessage.Add(UpdateStatusCode.Err_unable_to_create_major_upgrade, "Unable to create major upgrade");
            _logMessage.Add(UpdateStatusCode.Err_unable_to_create_minor_upgrade, "Unable to create minor upgrade");
            _logMessage.Add(UpdateStatusCode.Err_unable_to_download_file, "Unable to download file");
            _logMessage.Add(UpdateStatusCode.Err_unable_to_download_setup_file, "Unable to download the setup file");
            _logMessage.Add(UpdateStatusCode.Err_unable_to_launch_setup_file, "Error while trying to launch the setup file");
            _logMessage.Add(UpdateStatusCode.Err_unable_to_download_launch_setup_file, "Error while trying to download/install the setup file");
            _logMessage.Add(UpdateStatusCode.Err_unable_to_download_text_file, "Unable to download the text file");
            _logMessage.Add(UpdateStatusCode.Err_unable_to_get_file_size_from_server, "Unable to get file size from server");
            _logMessage.Add(UpdateStatusCode.Err_unable_to_find_last_major_upgrade, "Unable to find last major upgrade");
            _logMessage.Add(UpdateStatusCode.Err_unable_to_find_last_upgrade, "Unable to find last upgrade (major or minor)");
            _logMessage.Add(UpdateStatusCode.Err_load_XmlFile_load_error, "Error while loading XML file");
            _logMessage.Add(UpdateStatusCode.Err_load_XmlFile_parse_error, "Error while parsing XML file");
            _logMessage.Add(UpdateStatusCode.Err_load_XmlFile_bad_num_version, "Bad number version in XML file");
            _logMessage.Add(UpdateStatusCode.Err_load_XmlFile_parse_major_upgrade_error, "Error while parsing major upgrade in XML file");
            _logMessage.Add(UpdateStatusCode.Err_load_XmlFile_parse_minor_upgrade_error, "Error while parsing minor upgrade in XML file");
            _logMessage.Add(UpdateStatusCode.Err_Sync_ExecUpgradeProcess_already_running, "Synchronous ExecUpgradeProcess() method already running on another thread.");
			_logMessage.Add(UpdateStatusCode.Err_checking_versions_on_server, "Error while checking versions on server");
            _logMessage.Add(UpdateStatusCode.Err_load_XmlFile_parse_file_upgrade_error, "Error while parsing file upgrade in XML file");
            _logMessage.Add(UpdateStatusCode.Err_unable_to_create_file_upgrade, "Unable to create file upgrade");
            _logMessage.Add(UpdateStatusCode.Err_unable_to_find_last_file_upgrade, "Unable to find last file upgrade");
            _logMessage.Add(UpdateStatusCode.Err_unable_to_download_archive_file, "Unable to download archive file");
            _logMessage.Add(UpdateStatusCode.Err_unable_to_extract_files_from_zip, "Unable to extract files from archive zip");
            _logMessage.Add(UpdateStatusCode.Err_unable_to_download_unzip_archive_file, "Unable to download or unzip archive file");
            _logMessage.Add(UpdateStatusCode.Err_unable_to_find_file_after_unzip, "Unable to find file after unzip archive file");
        }
    }
}

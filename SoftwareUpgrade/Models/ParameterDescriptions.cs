/*
 * Shared constants: the storage folders and file names, the 30-day expiry window, and the key
 * passed to TripleDES when the version and registration files are read or written.
 */
namespace SoftwareUpgrade.Models
{
	public static class ParameterDescriptions
	{
		public const string RootITBserviceAppFolder = @"CymeVo\ITBserviceApp\SoftwareUpgrade";
		public const string SoftwareUpgradeFile = "SoftwareUpgrade.xml";
		/// <summary>
		/// Folder name of the registered application, combined with AppRegistrationFile to locate
		/// the registration record.
		/// </summary>
		public const string RegisteredApplicationFolder = @"Installer\Products\{D8E170C94BA74CFEAD0A070F002CE3C0}";
		public const string AppRegistrationFile = "Registration.xml";

		// in days
		public const int ExpirationDeadLine = 30;
		public static string EncryptionKey = "PLACEHOLDER-KEY-24-CHARS";
	}
}

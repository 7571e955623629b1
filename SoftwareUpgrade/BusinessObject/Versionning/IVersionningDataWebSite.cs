using System.Runtime.InteropServices;

namespace SoftwareUpgrade.BusinessObject.Versionning
{
    /// <summary>
    /// Dispatch-only COM interface; callers bind by DispId, so those numbers must not change.
    /// </summary>
    [Guid("90F3B79F-6EFB-46d8-A0AC-73B5EEF745E5")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IVersionningDataWebSite
    {
        /// <summary>
        /// URL of Web Site
        /// </summary>
        string Url { [DispId(1)] get; }

        /// <summary>
        /// Login name to connect to url
        /// </summary>
        string Login { [DispId(2)] get; }

        /// <summary>
        /// Password to connect to url
        /// </summary>
        string Password { [DispId(3)] get; }

        /// <summary>
        /// Folder where replication files are copies
        /// </summary>
        string ReplicationFolderPath { [DispId(4)] get; }

        /// <summary>
        /// Indicates if the url is a web site
        /// </summary>
        bool IsAWebSite { [DispId(5)] get; }

        /// <summary>
        /// Gets the full server path (WebSite Url OR Replication folder) of a remote server file using this class parameters
        /// </summary>
        /// <returns></returns>
        [DispId(6)]
        string GetServerFileFullPath(string FileName);

    }
}

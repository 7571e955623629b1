/*
 * Describes where versioning data lives: either a web server reached with Url, Login and Password,
 * or a local replication folder. Setting a non-empty ReplicationFolderPath switches every lookup
 * from web mode to folder mode. GetServerFileFullPath joins a relative file name to whichever base
 * is active, adding exactly one separator.
 */
using System;

namespace SoftwareUpgrade.BusinessObject.Versionning
{
    public abstract class VersionningDataBase : IVersionningDataWebSite
    {
        #region IVersionningDataWebSite Members

        public virtual string Url
        { get; protected set; }
        public virtual string Login
        { get; protected set; }
        public virtual string Password
        { get; protected set; }
        public virtual string ReplicationFolderPath
        { get; protected set; }
        
        /// <summary>
        /// The folder path takes precedence: Url is only used when ReplicationFolderPath is null or
        /// empty.
        /// </summary>
        public virtual bool IsAWebSite { get { return String.IsNullOrEmpty(ReplicationFolderPath); } }

        public string GetServerFileFullPath(string fileName)
        {
            string fullPath = null;
            if (IsAWebSite)
            {
                // A slash is added only when Url lacks one, so a base with or without a trailing
                // "/" gives the same result.
                fullPath = String.Format("{0}{1}{2}",
                                              Url,
                                              Url.EndsWith("/") ? "" : "/",
                                              fileName
                                              );
            }
            else
            {
                // Forward slashes become backslashes so relative names written for the web also
                // work as folder paths; for example, folder "rep" and file "sub/v.xml" give
                // "rep\sub\v.xml".
                string secureFilename = fileName.Replace("/", "\\");
                fullPath = String.Format("{0}{1}{2}",
                                              ReplicationFolderPath,
                                              ReplicationFolderPath.EndsWith("\\") ? "" : "\\",
                                              secureFilename
                                              );
            }
            return fullPath;
        }

        #endregion

        /// <summary>
        /// Rejects null or empty input, then accepts any well-formed URI string, including relative
        /// ones, because of UriKind.RelativeOrAbsolute.
        /// </summary>
        public static bool IsURLValid( string URLString)
        {
            if( string.IsNullOrEmpty( URLString))
                return false;
            return System.Uri.IsWellFormedUriString( URLString, System.UriKind.RelativeOrAbsolute);
        }

    }
}

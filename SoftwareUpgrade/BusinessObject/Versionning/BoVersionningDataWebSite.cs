/*
 * A deprecated data source that holds either a server URL with a login and password, or a
 * replication folder path, stored through the base class. Its constructors are private, so
 * instances come only from the two CreateWebSite factories. These return null rather than
 * throwing, when IsURLValid rejects the URL or the folder path is null or empty.
 */
using System;

using System.Runtime.InteropServices;

namespace SoftwareUpgrade.BusinessObject.Versionning
{
#region Versionning Data source
#region web server Data source
  /// <summary>
  /// Class describing the URL of a server and it's access
  /// </summary>
  [ClassInterface(ClassInterfaceType.None)]
  [Guid("DCD85A96-673F-4fe6-A653-A9024BB2BCC7")]
  [Obsolete("This class is deprecated. Use BoVersionningDataReplicationServiceInstance instead")]
  public class BoVersionningDataWebSite : VersionningDataBase
  {
    #region constructor
    private BoVersionningDataWebSite(string url,string login,string password)
    {
        this.Url = url;
      this.Login = login;
      this.Password = password;
    }

      private BoVersionningDataWebSite(string replicationFolderPath)
    {
      this.ReplicationFolderPath = replicationFolderPath;
    }
    #endregion
      public static BoVersionningDataWebSite CreateWebSite(string url, string login, string password)
    {
      BoVersionningDataWebSite webSite = null;

        if (BoVersionningDataWebSite.IsURLValid(url))
      {
          webSite = new BoVersionningDataWebSite(url, login, password);
      }
      return webSite;
    }
      /// <summary>
      /// Only null and zero length are rejected, so a path made of spaces is accepted.
      /// </summary>
      public static BoVersionningDataWebSite CreateWebSite(string folderPath)
    {
      BoVersionningDataWebSite webSite = null;
      if ((null != folderPath) && (0 != folderPath.Length))
      {
          webSite = new BoVersionningDataWebSite(folderPath);
      }
      return webSite;
    }
  }
#endregion
#endregion 
}

/*
 * Holds the settings an upgrade run needs: company and product names, product version, install
 * folder, version file name, silent and launch flags, and the list of data sources. While nothing
 * has been set, the name, version and folder getters fall back to the Application values. The name
 * and version-file setters check and trim their input, and return false without changing anything
 * when it is rejected. SetReplicationInstance both registers a source and sets the version file
 * name. CheckParamValidity then throws BoVersionningException when the list is empty or the file
 * name is not an .xml name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;
using SoftwareUpgrade.BusinessObject.Upgrade;
using SoftwareUpgrade.BusinessObject.Logging;
using ValneTia;

namespace SoftwareUpgrade.BusinessObject.Versionning
{
  /// <summary>
  /// ClassInterfaceType.None generates no class interface for COM, so COM clients reach the object
  /// through the interfaces it implements.
  /// </summary>
  [ClassInterface(ClassInterfaceType.None)]
  [Guid("63C51D43-2873-4020-8083-AAC0D6F5BB92")]
  public class BoVersionningParamsMgr : IVersionningParamsMgr
  {
      public string DownloadFolder
      {
          get
          {
              // Builds <CommonApplicationData>\<company>\SoftwareUpgradeDownload\<product>. The
              // path is recomputed on each read, so setting the company or product name later
              // changes it.
              return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), GetCompanyName(), "SoftwareUpgradeDownload", GetProductName());
          }
      }

    /// <summary>
    /// Get version file name
    /// </summary>
    public string GetVersionFileName()
    {
      return _versionFileName; 
    }
    /// <summary>
    /// Set version file name
    /// </summary>
    public bool SetVersionFileName(string fileName)
    {
      bool bRes = false;
      // The name is accepted only when it is non-blank and ends in ".xml", ignoring case and
      // surrounding spaces. It is stored trimmed, e.g. " Versions.XML " becomes "Versions.XML".
      if (IsVersionFileValid(fileName))
      {
        _versionFileName = fileName.Trim();
        bRes = true;
      }
      return bRes;
    }
    /// <summary>
    /// Get the Company name
    /// </summary>
    /// <returns>Company name</returns>
    public string GetCompanyName()
    {
      // Unlike GetProductName, this caches Application.CompanyName in the field on the first call,
      // and that value is kept until SetCompanyName replaces it.
      if (string.IsNullOrEmpty(_companyName))
        this._companyName = Application.CompanyName;
      return _companyName;
    }
    /// <summary>
    /// Set company name
    /// </summary>
    public bool SetCompanyName(string companyName)
    {
      bool bRes = false;

      // Null, empty and whitespace-only names are rejected with false, and the previous value is
      // kept.
      if ((companyName != null) && (!String.IsNullOrEmpty(companyName.Trim())))
      {
        this._companyName = companyName.Trim();
        bRes = true;
      }
      return bRes;
    }
    /// <summary>
    /// Get Product name
    /// </summary>
    public string GetProductName()
    {
      if (string.IsNullOrEmpty(_productName))
        return Application.ProductName;
      else
        return _productName;
    }

    /// <summary>
    /// Set product name
    /// </summary>
    public bool SetProductName(string productName)
    {
      bool bRes = false;

      // Same check as SetCompanyName: blank input returns false and keeps the old value, which is
      // otherwise the Application.ProductName fallback.
      if ((productName != null) && (!String.IsNullOrEmpty(productName.Trim())))
      {
        this._productName = productName.Trim();
        bRes = true;
      }
      return bRes;
    }
    /// <summary>
    /// This method is deprecated, use SetReplicationInstance instead
    /// </summary>
    [Obsolete("This method is deprecated, use SetReplicationInstance instead")]
    public BoVersionningDataWebSite AddWebSite(string url, string login, string password)
    {
      // The factory returns null for a URL that fails validation; nothing is added then, and the
      // null is passed back to the caller.
      BoVersionningDataWebSite webSite = BoVersionningDataWebSite.CreateWebSite(url, login, password);
      if ((null != webSite) && (!_listVersionningWebSite.Contains(webSite)))
        _listVersionningWebSite.Add(webSite);
      return webSite;
    }
    /// <summary>
    /// This method is deprecated, use SetReplicationInstance instead
    /// </summary>
    [Obsolete("This method is deprecated, use SetReplicationInstance instead")]
    public BoVersionningDataWebSite AddWebSite(string replicationFolderPath)
    {
      BoVersionningDataWebSite webSite = BoVersionningDataWebSite.CreateWebSite(replicationFolderPath);
      if ((null != webSite) && (!this._listVersionningWebSite.Contains(webSite)))
        this._listVersionningWebSite.Add(webSite);
      return webSite;
    }
    /// <summary>
    /// This method is deprecated, use VersionningWebSites property instead
    /// </summary>
    [Obsolete("This method is deprecated, use VersionningWebSites property instead")]
    public List<BoVersionningDataWebSite> GetWebSiteList()
    {
        List<BoVersionningDataWebSite> webSiteList = new List<BoVersionningDataWebSite>();
        // Keeps only the deprecated entries, so replication-service sources in the same list are
        // left out.
        foreach(IVersionningDataWebSite webSite in _listVersionningWebSite)
        {
            if (webSite is BoVersionningDataWebSite)
                webSiteList.Add(webSite as BoVersionningDataWebSite);
        }
        return webSiteList;
    }

      /// <summary>
      /// A null AppMgr, or one whose upgrade server fails URL validation, is ignored and nothing
      /// changes. Otherwise the instance is remembered and added unless an equal source is already
      /// listed. Its version file name then replaces _versionFileName without the .xml check,
      /// overwriting any earlier SetVersionFileName.
      /// </summary>
      public void SetReplicationInstance(ValneTia.AppMgr replicationObject)
    {
      if (replicationObject != null)
      {
        IVersionningDataWebSite replicationInstance = BoVersionningDataReplicationServiceInstance.CreateWebSite(replicationObject);
        if (replicationInstance != null)
        {
            replicationServiceInstance = replicationObject;
          if (!_listVersionningWebSite.Contains(replicationInstance))
            _listVersionningWebSite.Add(replicationInstance);

          _versionFileName = replicationServiceInstance.UpgradeVersionFileName;
        }
      }
    }
      public ValneTia.AppMgr GetReplicationInstance()
    {
      return replicationServiceInstance;
    }

    public List<IVersionningDataWebSite> VersionningWebSites { get { return _listVersionningWebSite; } }

    public string GetProductVersion()
    {
      // Null or empty falls back to Application.ProductVersion. SetProductVersion stores any value
      // unchecked, and passing null restores the fallback.
      if (string.IsNullOrEmpty(productVersion))
        return Application.ProductVersion;
      else
        return productVersion;
    }

    public void SetProductVersion(string productVersion)
    {
      this.productVersion = productVersion;
    }

    public string GetProductInstallFolder()
    {
      // Falls back to Application.StartupPath, the executable's folder, until a non-empty folder
      // is set.
      if (string.IsNullOrEmpty(productInstallFolder))
        return Application.StartupPath;
      else
        return productInstallFolder;
    }

    public void SetProductInstallFolder(string productInstallFolder)
    {
      this.productInstallFolder = productInstallFolder;
    }

    /// <summary>
    /// Never returns false: a failed check logs and throws, otherwise the result is true. The
    /// source list is checked first, so an empty list is reported even when the file name is also
    /// bad.
    /// </summary>
    public bool CheckParamValidity()
    {
      bool bRes = true;

      if (!IsWebSiteListValid())
      {
        SupgdLogger.FileLogger.Error("Missing parameter list of web server.");
        throw new BoVersionningException(UpdateStatusCode.Err_Parameter_Missing_WebList);
      }
      if (!IsVersionFileValid(_versionFileName))
      {
        SupgdLogger.FileLogger.Error("Missing parameter version file.");
        throw new BoVersionningException(UpdateStatusCode.Err_Parameter_Invalid_or_Missing_VersionFile);
      }

      return bRes;
    }

    public bool IsSilentMode()
    {
      return this.isSilentMode;
    }

    public void SetIsSilentMode(bool isSilentMode)
    {
      this.isSilentMode = isSilentMode;
    }

    public void SetLaunchMode(bool isLaunchMode)
    {
      this.isLaunchMode = isLaunchMode;
    }

    public bool IsLaunchMode()
    {
      return this.isLaunchMode;
    }

    #region Private methods
    /// <summary>
    /// Check if version file is valid
    /// </summary>
    private bool IsVersionFileValid(string fileName)
    {
      // Examples: "notes.txt" is rejected for its extension, and "   " is rejected as blank after
      // trimming.
      bool bRes = true;
      if (string.IsNullOrEmpty(fileName))
        bRes = false;
      if (bRes && (0 == fileName.Trim().Length))
        bRes = false;
      if (bRes && (!fileName.Trim().ToLowerInvariant().EndsWith(".xml")))
        bRes = false;
      return bRes;
    }
    /// <summary>
    /// Check webSiteList validity
    /// </summary>
    private bool IsWebSiteListValid()
    {
      return _listVersionningWebSite.Count!=0;
    }
    #endregion

    #region Private attributes
    /// <summary>
    /// Starts empty, so CheckParamValidity fails until a version file name is set directly or
    /// through SetReplicationInstance.
    /// </summary>
    private string _versionFileName = "";//version file name
    private string _companyName;//company name
    private string _productName;//product name
    private string productVersion;//product current version number
    private string productInstallFolder;//product install folder
    private bool isSilentMode;
    private bool isLaunchMode;
    /// <summary>
    /// Holds deprecated web-site sources and replication-service sources together;
    /// CheckParamValidity needs at least one entry.
    /// </summary>
    private List<IVersionningDataWebSite> _listVersionningWebSite = new List<IVersionningDataWebSite>();
    private AppMgr replicationServiceInstance;
    #endregion
  }
}

using System.Collections.Generic;
using System.Runtime.InteropServices;
using ValneTia;

namespace SoftwareUpgrade.BusinessObject.Versionning
{
    /// <summary>
    /// Interface defining methods to manage all parameters of versionning
    /// </summary>
    [Guid("BC707B8A-8F96-40f2-9681-3CBEFA6710F0")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IVersionningParamsMgr
    {
        /// <summary>
        /// Gets the ini version filename (for example "version.ini")
        /// </summary>
        /// <returns>ini version filename. If not specified then "version.ini"</returns>
        [DispId(1)]
        string GetVersionFileName();

        /// <summary>
        /// Sets the filename placed on version file placed on server
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        [DispId(2)]
        [System.Obsolete("This method is deprecated, use SetReplicationInstance instead")]
        bool SetVersionFileName(string fileName);

        /// <summary>
        /// Gets the name of company
        /// </summary>
        /// <returns></returns>
        [DispId(3)]
        string GetCompanyName();

        /// <summary>
        /// Sets the name of company. It must more than 0 car
        /// </summary>
        /// <param name="companyName"></param>
        /// <returns>true if the company name is not an empty string</returns>
        [DispId(4)]
        bool SetCompanyName(string companyName);

        /// <summary>
        /// Gets the name of product
        /// </summary>
        /// <returns></returns>
        [DispId(5)]
        string GetProductName();

        /// <summary>
        /// Sets the name of product. It must more than 0 car
        /// </summary>
        /// <param name="productName"></param>
        /// <returns>true if the produc is not an empty string</returns>
        [DispId(6)]
        bool SetProductName(string productName);

        /// <summary>
        /// Add the parameter to a website to get the version file and software upgrade files
        /// </summary>
        /// <param name="url">URL of WEB Site</param>
        /// <param name="login">Login tu web site</param>
        /// <param name="password">Password to web site</param>
		/// <returns>BoVersionningDataWebSite</returns>
        [DispId(7)]
        [System.Obsolete("This method is deprecated, use SetReplicationInstance instead")]
        BoVersionningDataWebSite AddWebSite(string url,string login,string password);

        /// <summary>
        /// Add the parameter to a network path where files are located. LAN
        /// It does not require to have an URL, login and a password
        /// With server copy and versionning checking is faster
        /// </summary>
        /// <param name="replicationFolderPath">folder where web site files are copied</param>
        /// <returns>true if the replication folder exists</returns>
        [DispId(8)]
        [System.Obsolete("This method is deprecated, use SetReplicationInstance instead")]
        BoVersionningDataWebSite AddWebSite(string replicationFolderPath);

        /// <summary>
        /// Return the list of url registered 
        /// </summary>
        /// <returns>list BoVersionningDataWebSite</returns>
        [DispId(9)]
        [System.Obsolete("This method is deprecated, use VersionningWebSites property instead")]
        List<BoVersionningDataWebSite> GetWebSiteList();

        /// <summary>
        /// Sets the replication object instance.
        /// </summary>
        /// <param name="replicationObject">The AppMgr replication object.</param>
        [DispId(10)]
        void SetReplicationInstance(AppMgr replicationObject);

        /// <summary>
        /// Gets the replication object instance.
        /// </summary>
        /// <returns>The AppMgr replication object.</returns>
        [DispId(11)]
        AppMgr GetReplicationInstance();

        /// <summary>
        /// Returns the list of versionning web sites registered.
        /// </summary>
        /// <value>List of IVersionningDataWebSite</value>
        [DispId(12)]
        List<IVersionningDataWebSite> VersionningWebSites { get; }

        /// <summary>
        /// Gets the current version of the software.
        /// </summary>
        /// <returns>The current product version.</returns>
        [DispId(13)]
        string GetProductVersion();

        /// <summary>
        /// Sets the current version of the software.
        /// </summary>
        /// <param name="productVersion">The product version.</param>
        [DispId(14)]
        void SetProductVersion(string productVersion);

        /// <summary>
        /// Gets the current product installation folder.
        /// </summary>
        /// <returns>The path of the product installation folder.</returns>
        [DispId(15)]
        string GetProductInstallFolder();

        /// <summary>
        /// Sets the current product installation folder.
        /// </summary>
        /// <param name="productInstallFolder">The current product installation folder.</param>
        [DispId(16)]
        void SetProductInstallFolder(string productInstallFolder);

    }
}

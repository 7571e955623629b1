/*
 * Loads a versions XML document, either downloaded from a web server or read from a replication
 * folder, and turns it into upgrade objects. The expected order is: LoadVersionningWebXmlFile
 * fills the shared XmlDocument, SetWebFilesDownloader supplies the downloader used to look up file
 * sizes, and then one of the public Parse methods is called. Each Parse method resets its own
 * result list, tries the known root tags in precedence order, and builds objects through the
 * Create methods. Parsing problems are logged and surface as BoVersionningException carrying an
 * UpdateStatusCode, while an HTTP 404 on the versions file only makes loading return false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using ValneTia;
using SoftwareUpgrade.BusinessObject.Logging;
using SoftwareUpgrade.BusinessObject.Versionning;
using SoftwareUpgrade.BusinessObject.Upgrade;
using SoftwareUpgrade.BusinessObject.Enums;

namespace SoftwareUpgrade.BusinessObject.Versionning
{
    internal class BoVersionningDataLoader
    {
        #region Variables membres

        /// <summary>
        /// Shared by loading, both parse paths and WriteXmlVersionsFile, so every parse reads
        /// whatever document was last loaded.
        /// </summary>
        private XmlDocument _xmlVersionsFile = new XmlDocument();
        /// <summary>
        /// Recreated by ParseVersionningMajorUpgradeData and filled by CreateMajorUpgrade, so it is
        /// null until that public method runs.
        /// </summary>
        private List<BoMajorUpgrade> _listMajorUpgrade;
        /// <summary>
        /// Used by the Create methods to read file sizes, so it must be set through
        /// SetWebFilesDownloader before parsing.
        /// </summary>
        private BoVersionningFilesDownloader _webFileDownloader;
        /// <summary>
        /// Recreated by ParseVersionningFileUpgradeData and filled only with patches newer than the
        /// installed ones.
        /// </summary>
        private List<BoFileUpgrade> _listFileUpgrade;
        ITBservice ITBSvc = new ITBservice();

        #endregion

        #region Methodes privees

        /// <summary>
        /// A missing child element gives an empty string rather than null, so callers can pass the
        /// result straight to the parsers and criticity lookups.
        /// </summary>
        protected string GetNodeText(XmlNode node)
        {
            if (node == null)
                return string.Empty;
            return node.InnerText.Trim();
        }
        /// <summary>
        /// Returns an empty string both when the node is missing and when it lacks the attribute,
        /// which is how an absent MD5 checksum reaches the upgrade objects.
        /// </summary>
        protected string GetNodeAttribute(XmlNode node, string attributeName)
        {
            if (node == null)
                return string.Empty;

            if (node.Attributes[attributeName] == null)
                return string.Empty;

            return node.Attributes[attributeName].Value;
        }

        #region Méthodes de récupération du fichier versionning

        /// <summary>
        /// Returns true when the document was loaded, false when the web server answered 404 for
        /// the file, and throws BoVersionningException for every other failure.
        /// </summary>
        public bool LoadVersionningWebXmlFile(
            IVersionningDataWebSite webSite,
            string fileToLoad)
        {
            bool loadingResult = false;
            
            // This full path is used to open the file in folder mode and to build error messages,
            // while the web branch passes only the relative name to the downloader.
            string fullPathFile = webSite.GetServerFileFullPath(fileToLoad);
            Stream loadedXmlFile = null;

            try
            {
                if (webSite.IsAWebSite)
                {
                    // The downloader gets the site's credentials and the interactive timeout; it
                    // is disposed right after the stream is obtained, and the stream itself is
                    // closed in the finally block.
                    using (ValneTia.Networking.HttpDownloader webSiteDownloader = new ValneTia.Networking.HttpDownloader(webSite.Url, webSite.Login, webSite.Password, false, Constants.InteractiveDownloadTimout))
                        loadedXmlFile = webSiteDownloader.DownloadFile(new ValneTia.SignedFile(fileToLoad, null));
                }
                else
                {
                    loadedXmlFile = File.OpenRead(fullPathFile);
                }
                // Clearing the resolver stops the document from fetching external DTDs or entities
                // while it loads.
                _xmlVersionsFile.XmlResolver = null;
                _xmlVersionsFile.Load(loadedXmlFile);
                loadingResult = true;
            }
            catch (Exception ex)
            {
                if (ex is WebException)
                {
                    // Only a protocol error whose response is an HTTP 404 is treated as "no
                    // versions file": nothing is logged, and loadingResult stays false.
                    if (((WebException)ex).Status == WebExceptionStatus.ProtocolError
                        &&((WebException)ex).Response != null
                        && ((HttpWebResponse)((WebException)ex).Response).StatusCode == HttpStatusCode.NotFound)
                    {
                        //Le fichier n'est pas trouvé sur le serveur, c'est normal,
                        //pas de modification a apporter à l'application
                    }
                    else
                    {
                        // Every other web failure, such as a timeout or a 401, is reported as a
                        // server connection error.
                        SupgdLogger.FileLogger.Warn("unable to connect to url=" + webSite.Url + ".\r\nException raised: " + ITBservice.GetExceptionFullMessage(ex));
                        throw new BoVersionningException(UpdateStatusCode.Err_unable_to_connect_to_server, ex);
                    }
                }
                else
                {
                    // Non-web failures, such as a missing local file or malformed XML, are
                    // reported as a loading error on the full path.
                    SupgdLogger.FileLogger.Error(
                        "Xml loading error on file: " + fullPathFile + ".\r\n" +
                        "Exception raised: " + ITBservice.GetExceptionFullMessage(ex));
                    throw new BoVersionningException(UpdateStatusCode.Err_load_XmlFile_load_error, ex);
                }
            }
            finally
            {
                // The stream is null when opening or downloading failed, so the null check is
                // needed before it is closed.
                if(loadedXmlFile != null)
                {
                    loadedXmlFile.Close();
                    loadedXmlFile.Dispose();
                }
            }
            return loadingResult;
        }
        #endregion

        #region Méthodes de parse du fichier versionning

        /// <summary>
        /// Builds one major upgrade, adds it to _listMajorUpgrade, and returns it so the caller can
        /// attach minor upgrades to it. Any problem ends in BoVersionningException.
        /// </summary>
        protected BoMajorUpgrade CreateMajorUpgrade(
            string numVersStr,
            string setupFileStr,
            string setupChecksumStr,
            string setupParamsStr,
            string releaseNoteFileStr,
            string releaseNoteChecksumStr,
            string critLvlStr)
        {
            BoMajorUpgrade majorUpgrade = new BoMajorUpgrade();
            try
            {
                // An unparsable version stops the whole parse, because the exception propagates
                // through every caller.
                if (!majorUpgrade.SetFullVersionStr(numVersStr))
                {
                    SupgdLogger.FileLogger.Error(
                        "Unable to create major upgrade for Setup file: " + setupFileStr + 
                        ", Release note file: " + releaseNoteFileStr +
                        ". Bad version number: " + numVersStr);
                    throw new BoVersionningException(UpdateStatusCode.Err_load_XmlFile_bad_num_version);
                }
                majorUpgrade.FilePath = setupFileStr;
                majorUpgrade.FileChecksum = setupChecksumStr;
                majorUpgrade.Params = setupParamsStr;
                // This contacts the downloader for each entry, so a failure here, such as a null
                // downloader, is wrapped as Err_unable_to_create_major_upgrade.
                majorUpgrade.FileSize = _webFileDownloader.GetFileSize(setupFileStr);
                majorUpgrade.ReleaseNotesFilePath = releaseNoteFileStr;
                majorUpgrade.ReleaseNotesChecksum = releaseNoteChecksumStr;
                // The name match ignores case, and any other text, including the empty string from
                // a missing criticityLevel element, falls back to HighlyRecommended instead of
                // failing.
                if (Enum.GetNames(typeof(VersionningCriticityLevel)).Contains(critLvlStr, StringComparer.OrdinalIgnoreCase))
                {
                    majorUpgrade.Criticity = (VersionningCriticityLevel)Enum.Parse(typeof(VersionningCriticityLevel), critLvlStr, true);
                }
                else
                {
                    majorUpgrade.Criticity = VersionningCriticityLevel.HighlyRecommended;
                }

                // The object joins the result list only after every field has been set, so a
                // failed entry is never added.
                _listMajorUpgrade.Add(majorUpgrade);
            }
            catch (BoVersionningException)
            {
                // Exceptions already carrying a status code are logged with context and rethrown
                // unchanged, so the first status code is the one that reaches the caller.
                SupgdLogger.FileLogger.Error(
                        "Unable to create major upgrade for setup file: " + 
                        setupFileStr +
                        " and/or release note file: " +
                        releaseNoteFileStr +
                        ", Version number: " + numVersStr);
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception is wrapped so that callers only ever see
                // BoVersionningException.
                SupgdLogger.FileLogger.Error(
                        "Unable to create major upgrade for setup file: " + 
                        setupFileStr +
                        " and/or release note file: " +
                        releaseNoteFileStr +
                        ", Version number: " + numVersStr + ".\r\n" +
                        "Exception raised: " + ITBservice.GetExceptionFullMessage(ex));
                throw new BoVersionningException(UpdateStatusCode.Err_unable_to_create_major_upgrade, ex);
            }
            return majorUpgrade;
        }

        /// <summary>
        /// Builds one minor upgrade between two versions and appends it to the parent's list. It
        /// returns true on success and throws otherwise, so false never comes back to
        /// ParseMinorUpgradeList.
        /// </summary>
        protected bool CreateMinorUpgrade(
            BoMajorUpgrade parent,
            string numVersFromStr,
            string numVersToStr,
            string setupFileStr,
            string setupChecksumStr,
            string setupParamsStr,
            string releaseNoteFileStr,
            string releaseNoteChecksumStr,
            string critLvlStr)
        {
            BoMinorUpgrade minorUpgrade = new BoMinorUpgrade(parent);
            bool isSuccess = false;
            try
            {
                // Both bounds must parse; the numVers element gives the start version and the to
                // element gives the end version.
                if (!minorUpgrade.SetFullVersionStartStr(numVersFromStr))
                {
                    SupgdLogger.FileLogger.Error(
                        "Error creating Minor Upgrade for file : " + setupFileStr +
                        " with release note file: " + releaseNoteFileStr +
                        ". Bad version number: " + numVersFromStr);                    
                    throw new BoVersionningException(UpdateStatusCode.Err_load_XmlFile_bad_num_version);
                }
                if (!minorUpgrade.SetFullVersionEndStr(numVersToStr))
                {
                    SupgdLogger.FileLogger.Error(
                        "Error creating Minor Upgrade for file : " + setupFileStr + 
                        " with release note file: " + releaseNoteFileStr +
                        ". Bad version number: " + numVersToStr);
                    throw new BoVersionningException(UpdateStatusCode.Err_load_XmlFile_bad_num_version);
                }
                minorUpgrade.FilePath = setupFileStr;
                minorUpgrade.FileChecksum = setupChecksumStr;
                minorUpgrade.Params = setupParamsStr;
                minorUpgrade.FileSize = _webFileDownloader.GetFileSize(setupFileStr);
                minorUpgrade.ReleaseNotesFilePath = releaseNoteFileStr;
                minorUpgrade.ReleaseNotesChecksum = releaseNoteChecksumStr;
                if (Enum.GetNames(typeof(VersionningCriticityLevel)).Contains(critLvlStr, StringComparer.OrdinalIgnoreCase))
                {
                    minorUpgrade.Criticity = (VersionningCriticityLevel)Enum.Parse(typeof(VersionningCriticityLevel), critLvlStr, true);
                }
                else
                {
                    minorUpgrade.Criticity = VersionningCriticityLevel.HighlyRecommended;
                }



                // The back-reference was set in the constructor, but the parent only knows about
                // the child once it is added here.
                parent.MinorUpgradeList.Add(minorUpgrade);
                isSuccess = true;
            }
            catch (BoVersionningException)
            {
                SupgdLogger.FileLogger.Error("Error creating Minor Upgrade for Setup file : " + 
                    setupFileStr + " with Release note file: " + releaseNoteFileStr);
                throw;
            }
            catch (Exception ex)
            {
                SupgdLogger.FileLogger.Error(
                    "Error creating Minor Upgrade for Setup file : " + 
                    setupFileStr + " with Release note file: " + releaseNoteFileStr + ".\r\n" +
                    "Exception raised: " + ITBservice.GetExceptionFullMessage(ex));
                throw new BoVersionningException(UpdateStatusCode.Err_unable_to_create_minor_upgrade, ex);
            }
            return isSuccess;
        }

        /// <summary>
        /// Builds a file-based patch and hands it back through the out parameter without adding it
        /// to any list. ParseFileUpgradeList then decides whether the patch is newer than what is
        /// installed.
        /// </summary>
        protected bool CreateFileUpgrade(
            string numVersionStr,
            string archiveFileStr,
            string archiveChecksumStr, 
            string releaseNoteFileStr,
            string releaseNoteChecksumStr,
            string criticityLevelStr,
            string isCommercialPatchStr,
            string patchLevel,
            out BoFileUpgrade fileUpgrade)
        {
            bool isSuccess = false;
            // The object is created before the try so the out parameter is always assigned, even
            // when an exception is thrown.
            fileUpgrade = new BoFileUpgrade();
            try
            {
                if (!fileUpgrade.SetFullVersionStr(numVersionStr))
                {
                    SupgdLogger.FileLogger.Error(
                        "Unable to create file upgrade for archive file: " + archiveFileStr +
                        ", Release note file: " + releaseNoteFileStr +
                        ". Bad version number: " + numVersionStr);
                    throw new BoVersionningException(UpdateStatusCode.Err_load_XmlFile_bad_num_version);
                }
                fileUpgrade.FilePath = archiveFileStr;
                fileUpgrade.FileChecksum = archiveChecksumStr;
                fileUpgrade.FileSize = _webFileDownloader.GetFileSize(archiveFileStr);
                fileUpgrade.ReleaseNotesFilePath = releaseNoteFileStr;
                fileUpgrade.ReleaseNotesChecksum = releaseNoteChecksumStr;
                // Unlike the setup upgrades, file upgrades also record the size of the release
                // note, which means a second lookup through the downloader.
                fileUpgrade.ReleaseNoteFileSize = _webFileDownloader.GetFileSize(releaseNoteFileStr);
                bool isCommercialPatch;
                // bool.TryParse accepts only "true" or "false" in any letter case; for example
                // "1", "yes" or an empty string all give false.
                fileUpgrade.IsCommercialPatch = bool.TryParse(isCommercialPatchStr, out isCommercialPatch) ? isCommercialPatch : false;
                // A commercial patch is always treated as program level, whatever patchLevel says.
                if( fileUpgrade.IsCommercialPatch )
                {
                    fileUpgrade.PatchLevel = PatchLevels.Program;
                }
                else
                {
                    PatchLevels tempPatchLevel;
                    // A missing or unknown patchLevel defaults to Program, case-insensitively; for
                    // example "" gives Program.
                    fileUpgrade.PatchLevel = Enum.TryParse<PatchLevels>(patchLevel, true, out tempPatchLevel) ? tempPatchLevel : PatchLevels.Program;
                }
                if (Enum.GetNames(typeof(VersionningCriticityLevel)).Contains(criticityLevelStr, StringComparer.OrdinalIgnoreCase))
                {
                    fileUpgrade.Criticity = (VersionningCriticityLevel)Enum.Parse(typeof(VersionningCriticityLevel), criticityLevelStr, true);
                }
                else
                {
                    fileUpgrade.Criticity = VersionningCriticityLevel.HighlyRecommended;
                }
                isSuccess = true;
            }
            catch (BoVersionningException)
            {
                SupgdLogger.FileLogger.Error(
                        "Unable to create file upgrade for archive file: " +
                        archiveFileStr +
                        " and/or release note file: " +
                        releaseNoteFileStr +
                        ", Version number: " + numVersionStr);
                throw;
            }
            catch (Exception ex)
            {
                SupgdLogger.FileLogger.Error(
                        "Unable to create file upgrade for archive file: " + 
                        archiveFileStr +
                        " and/or release note file: " +
                        releaseNoteFileStr +
                        ", Version number: " + numVersionStr + ".\r\n" +
                        "Exception raised: " + ITBservice.GetExceptionFullMessage(ex));
                throw new BoVersionningException(UpdateStatusCode.Err_unable_to_create_file_upgrade, ex);
            }
            return isSuccess;
        }

        /// <summary>
        /// Adds every minorUpgrade under nodeParent to majorUpgrade. A node with no
        /// minorUpgradeList is valid and returns true.
        /// </summary>
        protected bool ParseMinorUpgradeList(XmlNode nodeParent, BoMajorUpgrade majorUpgrade)
        {
            bool success = false;
            bool hasNode = false;
            try
            {
                // The XPath is relative to the majorUpgrade node, so minor upgrades are only taken
                // from inside their own major upgrade.
                XmlNodeList minorUpgradeNodeList = nodeParent.SelectNodes("minorUpgradeList/minorUpgrade");
                hasNode = (minorUpgradeNodeList != null) && (minorUpgradeNodeList.Count > 0);
                if (hasNode)
                {
                    success = true;
                    foreach (XmlNode curNode in minorUpgradeNodeList)
                    {
                        string numVersFromStr = GetNodeText(curNode.SelectSingleNode("numVers"));
                        string numVersToStr = GetNodeText(curNode.SelectSingleNode("to"));
                        string setupFileStr = GetNodeText(curNode.SelectSingleNode("setupFile"));
                        string setupChecksumStr = GetNodeAttribute(curNode.SelectSingleNode("setupFile"), "MD5");
                        string setupParamsStr = GetNodeText(curNode.SelectSingleNode("setupParams"));
                        string releaseNoteFileStr = GetNodeText(curNode.SelectSingleNode("releaseNoteFile"));
                        string releaseNoteChecksumStr = GetNodeAttribute(curNode.SelectSingleNode("releaseNoteFile"), "MD5");
                        string critLvlStr = GetNodeText(curNode.SelectSingleNode("criticityLevel"));

                        // The &= keeps success false once any entry has reported false, while the
                        // loop still processes the remaining entries.
                        success &= CreateMinorUpgrade(majorUpgrade, numVersFromStr, numVersToStr,
                                        setupFileStr, setupChecksumStr, setupParamsStr,
                                        releaseNoteFileStr, releaseNoteChecksumStr, critLvlStr);
                    }
                }
            }
            catch (BoVersionningException)
            {
                SupgdLogger.FileLogger.Error(
                        "Error while parsing minor upgrade in XML file on Node: minorUpgradeList/minorUpgrade");
                throw;
            }
            catch (Exception ex)
            {
                SupgdLogger.FileLogger.Error(
                        "Error while parsing minor upgrade in XML file on Node: minorUpgradeList/minorUpgrade.\r\n" +
                        "Exception raised: " + ITBservice.GetExceptionFullMessage(ex));
                throw new BoVersionningException(UpdateStatusCode.Err_load_XmlFile_parse_minor_upgrade_error, ex);
            }
            // With no minor upgrades success is still false, so this early return is what makes an
            // empty list count as success.
            if (!hasNode)
                return true;
            return success;
        }

        /// <summary>
        /// Tries each root tag in order and parses the first one that has majorUpgrade children.
        /// When no tag has any, it returns true with an empty list.
        /// </summary>
        protected bool ParseMajorUpgradeList(string[] mainXmlTagList)
        {
            bool success = false;
            bool hasNode = false;
            XmlNodeList majorUpgradeNodeList = null;

            foreach (string mainXmlTag in mainXmlTagList)
            {
                try
                {
                    // For example, if software-versions/majorUpgradeList has two majorUpgrade
                    // nodes, both are parsed and the maint-versions tag is never looked at.
                    majorUpgradeNodeList = _xmlVersionsFile.SelectNodes(mainXmlTag + "/majorUpgrade");
                    hasNode = majorUpgradeNodeList != null && majorUpgradeNodeList.Count > 0;
                    if (hasNode)
                    {
                        success = true;
                        foreach (XmlNode curNode in majorUpgradeNodeList)
                        {
                            string numVersStr = GetNodeText(curNode.SelectSingleNode("numVers"));
                            string setupFileStr = GetNodeText(curNode.SelectSingleNode("setupFile"));
                            string setupChecksumStr = GetNodeAttribute(curNode.SelectSingleNode("setupFile"), "MD5");
                            string setupParamsStr = GetNodeText(curNode.SelectSingleNode("setupParams"));
                            string releaseNoteFileStr = GetNodeText(curNode.SelectSingleNode("releaseNoteFile"));
                            string releaseNoteChecksumStr = GetNodeAttribute(curNode.SelectSingleNode("releaseNoteFile"), "MD5");
                            string critLvlStr = GetNodeText(curNode.SelectSingleNode("criticityLevel"));

                            BoMajorUpgrade curMajorUpgrade = CreateMajorUpgrade(numVersStr, setupFileStr, setupChecksumStr, setupParamsStr,
                                                releaseNoteFileStr, releaseNoteChecksumStr, critLvlStr);
                            // Minor upgrades are parsed right after their major upgrade is created
                            // and added, so the parent already holds a complete version when its
                            // children are attached.
                            success &= ParseMinorUpgradeList(curNode, curMajorUpgrade);

                        }
                        // Stopping after the first successful tag gives the first tag in the list
                        // precedence over the later ones.
                        if (success)
                            break;
                    }
                }
                catch (BoVersionningException)
                {
                    SupgdLogger.FileLogger.Error(
                        "Error while parsing major upgrade in XML file on Node: " + mainXmlTag + "/majorUpgrade");
                    throw;
                }
                catch (Exception ex)
                {
                    SupgdLogger.FileLogger.Error(
                        "Error while parsing major upgrade in XML file on Node: " + mainXmlTag + "/majorUpgrade.\r\n" +
                        "Exception raised: " + ITBservice.GetExceptionFullMessage(ex));
                    throw new BoVersionningException(UpdateStatusCode.Err_load_XmlFile_parse_major_upgrade_error, ex);
                }
            }
            // hasNode holds the result for the last tag examined, so when no tag had nodes, the
            // empty result is reported as success.
            if (!hasNode)
                return true;
            return success;
        }

        /// <summary>
        /// Walks the fileUpgrade entries under the first root tag that has any. It keeps only
        /// entries whose numVers equals the installed application version, and only patches newer
        /// than the matching installed patch level.
        /// </summary>
        protected bool ParseFileUpgradeList(string[] mainXmlTagList, BoExtendedAppVersion currentAppVersion, BoExtendedAppVersion currentUserpatchVersion, BoExtendedAppVersion currentBusinesspatchVersion)
        {
            bool success = false;
            bool hasNode = false;
            XmlNodeList fileUpgradeNodeList = null;

            string numVersionStr;

            foreach (string mainXmlTag in mainXmlTagList)
            {
                try
                {
                    fileUpgradeNodeList = _xmlVersionsFile.SelectNodes(mainXmlTag + "/fileUpgrade");
                    hasNode = fileUpgradeNodeList != null && fileUpgradeNodeList.Count > 0;
                    if (hasNode)
                    {
                        success = true;
                        foreach (XmlNode curNode in fileUpgradeNodeList)
                        {
                            numVersionStr = GetNodeText(curNode.SelectSingleNode("numVers"));
                            if( numVersionStr != currentAppVersion.GetVersionOnFourDigits())
                                continue;

                            string patchVersionStr = GetNodeText(curNode.SelectSingleNode("patchVersion"));
                            string archiveFileStr = GetNodeText(curNode.SelectSingleNode("archiveFile"));
                            string archiveChecksumStr = GetNodeAttribute(curNode.SelectSingleNode("archiveFile"), "MD5");
                            string releaseNoteFileStr = GetNodeText(curNode.SelectSingleNode("releaseNoteFile"));
                            string releaseNoteChecksumStr = GetNodeAttribute(curNode.SelectSingleNode("releaseNoteFile"), "MD5");
                            string critLvlStr = GetNodeText(curNode.SelectSingleNode("criticityLevel"));
                            string isCommercialPatchStr = GetNodeText(curNode.SelectSingleNode("isCommercialPatch"));
                            string patchLevel = GetNodeText(curNode.SelectSingleNode("patchLevel"));
                            BoFileUpgrade fileUpgrade;

                            // The patchVersion element, not numVers, becomes the upgrade's own
                            // version.
                            bool tempSuccess = CreateFileUpgrade(patchVersionStr, archiveFileStr, archiveChecksumStr,
                                                                releaseNoteFileStr, releaseNoteChecksumStr, critLvlStr, isCommercialPatchStr, patchLevel, out fileUpgrade);

                            BoExtendedAppVersion fileUpgradeVersion;
                            // patchVersion is parsed a second time as an extended version to get
                            // its PatchNumber; if that parse fails, the entry is dropped silently.
                            if (tempSuccess && BoExtendedAppVersion.TryParse(patchVersionStr, out fileUpgradeVersion))
                            {
                                BoExtendedAppVersion comparisonVersion;
                                // Each patch is compared with the installed version of the same
                                // kind: commercial patches against the business patch version,
                                // program-level patches against the application version, and other
                                // levels against the user patch version.
                                if (fileUpgrade.IsCommercialPatch)
                                {
                                    comparisonVersion = currentBusinesspatchVersion;
                                }
                                else
                                {
                                    comparisonVersion = (fileUpgrade.PatchLevel == PatchLevels.Program) ? currentAppVersion : currentUserpatchVersion;
                                }

                                // The comparison is strictly greater; for example, with an
                                // installed PatchNumber of 4, an entry with 5 is kept, while 4 or
                                // 3 is skipped.
                                if (fileUpgradeVersion.PatchNumber > comparisonVersion.PatchNumber)
                                {
                                    _listFileUpgrade.Add(fileUpgrade);
                                }
                            }

                            // An entry skipped for being older still counts as a success; only the
                            // result of CreateFileUpgrade affects success.
                            success &= tempSuccess;
                        }
                        // As with major upgrades, the first tag that has entries wins, even when
                        // none of its entries match the installed version.
                        if (success)
                            break;
                    }
                }
                catch (BoVersionningException)
                {
                    SupgdLogger.FileLogger.Error(
                        "Error while parsing file upgrade in XML file on Node: " + mainXmlTag + "/fileUpgrade");
                    throw;
                }
                catch (Exception ex)
                {
                    SupgdLogger.FileLogger.Error(
                        "Error while parsing file upgrade in XML file on Node: " + mainXmlTag + "/fileUpgrade.\r\n" +
                        "Exception raised: " + ITBservice.GetExceptionFullMessage(ex));
                    throw new BoVersionningException(UpdateStatusCode.Err_load_XmlFile_parse_file_upgrade_error, ex);
                }
            }
            // Returns true when no tag had any fileUpgrade node, so an empty result is not treated
            // as an error.
            if (!hasNode)
                return true;
            return success;
        }
        #endregion

        #endregion


        #region Methodes publiques
        /// <summary>
        /// Returns the major upgrades, with their minor upgrades attached, found under the first
        /// root tag that has any. It requires the document to be loaded and the downloader to be
        /// set beforehand.
        /// </summary>
        public List<BoMajorUpgrade> ParseVersionningMajorUpgradeData()
        {
            // A fresh list on each call keeps repeated calls from accumulating entries from
            // earlier parses.
            _listMajorUpgrade = new List<BoMajorUpgrade>();

            // The order matters: software-versions is tried before maint-versions.
            string[] mainNodeXmlList = { "software-versions/majorUpgradeList",
                                       "maint-versions/majorUpgradeList" };
            try
            {
                // A false result becomes a generic parse error, while any BoVersionningException
                // thrown deeper keeps its more specific status code.
                if (!ParseMajorUpgradeList(mainNodeXmlList))
                    throw new BoVersionningException(UpdateStatusCode.Err_load_XmlFile_parse_error);
            }
            catch (BoVersionningException)
            {
                // Builds the list of root tags for the log, for example
                // "software-versions/majorUpgradeList, maint-versions/majorUpgradeList, " with a
                // trailing separator.
                string nodeName = string.Empty;
                foreach (string mainNodeName in mainNodeXmlList)
                {
                    nodeName += mainNodeName + ", ";
                }
                SupgdLogger.FileLogger.Error(
                                    "Error while parsing XML file on Node(s) : " + nodeName);
                throw;
            }
            catch (Exception ex)
            {
                SupgdLogger.FileLogger.Error(
                    "Error while parsing XML file.\r\n" +
                    "Exception raised: " + ITBservice.GetExceptionFullMessage(ex));
                throw new BoVersionningException(UpdateStatusCode.Err_load_XmlFile_parse_error, ex);
            }

            return _listMajorUpgrade;
        }



        /// <summary>
        /// Returns only the file upgrades that apply to the installed application version and are
        /// newer than the installed patch of the same kind. The three version arguments are read
        /// through GetVersionOnFourDigits and PatchNumber.
        /// </summary>
        public List<BoFileUpgrade> ParseVersionningFileUpgradeData(BoExtendedAppVersion currentAppVersion, BoExtendedAppVersion currentUserpatchVersion, BoExtendedAppVersion currentBusinesspatchVersion)
        {
            // The list is reset on each call, like the major upgrade list, so results never carry
            // over between calls.
            _listFileUpgrade = new List<BoFileUpgrade>();

            string[] mainNodeXmlList = { "software-versions/fileUpgradeList",
                                       "maint-versions/fileUpgradeList" };
            try
            {
                if (!ParseFileUpgradeList(mainNodeXmlList, currentAppVersion, currentUserpatchVersion, currentBusinesspatchVersion))
                    throw new BoVersionningException(UpdateStatusCode.Err_load_XmlFile_parse_file_upgrade_error);
            }
            catch (BoVersionningException)
            {
                string nodeName = string.Empty;
                foreach (string mainNodeName in mainNodeXmlList)
                {
                    nodeName += mainNodeName + ", ";
                }
                SupgdLogger.FileLogger.Error(
                                    "Error while parsing XML file on Node(s) : " + nodeName);
                throw;
            }
            catch (Exception ex)
            {
                SupgdLogger.FileLogger.Error(
                    "Error while parsing XML file.\r\n" +
                    "Exception raised: " + ITBservice.GetExceptionFullMessage(ex));
                throw new BoVersionningException(UpdateStatusCode.Err_load_XmlFile_parse_error, ex);
            }

            return _listFileUpgrade;
        }

        /// <summary>
        /// A null argument is ignored and the downloader set earlier is kept.
        /// </summary>
        public void SetWebFilesDownloader(BoVersionningFilesDownloader webFilesDownloader)
        {
            if (webFilesDownloader != null)
                _webFileDownloader = webFilesDownloader;
        }

        /// <summary>
        /// Writes the document as it was last loaded, which may be a different source than the one
        /// the upgrade lists were parsed from if loading happened again later.
        /// </summary>
        public void WriteXmlVersionsFile(string PathToWrite)
        {
            _xmlVersionsFile.Save(PathToWrite);
        }
        #endregion
    }
}

/*
 * Applies file patches described by a version XML file in the reading folder. Run keeps the
 * fileUpgradeList entries whose numVers matches the installed product on four parts and whose
 * patchVersion is newer than the matching local version (product, user patch or business patch),
 * and orders them by patch number. For each entry it unzips the archive into the extract folder,
 * follows that archive's content.xml to copy files into target folders, and then calls
 * UpdateBusinessPatchVersion or UpdateApplicationVersion. Afterwards it shows a notification
 * unless only business patches are allowed, empties the reading folder, and returns 0, or -1 on
 * failure.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Ionic.Zip;
using SoftwareUpdater.Logging;
using SoftwareUpdater.UpgradeManagers;

namespace SoftwareUpdater
{

    #region file upgrade manager class
    public class FileUpgradeManager : UpgradeManagerBase
    {
        #region Attributes

        /// <summary>
        /// Installed versions, parsed in the constructor. A patch is due only when its patchVersion
        /// is greater than whichever of these matches its kind.
        /// </summary>
        private readonly ExtendedAppVersion currentProductVersion;

        private readonly ExtendedAppVersion userPatchVersion;

        private readonly ExtendedAppVersion businessPatchVersion;

        /// <summary>
        /// When true, only entries marked isCommercialPatch are applied and no notification forms
        /// appear.
        /// </summary>
        private readonly bool businessPatchOnly;

        private readonly string rootInstallPath;
        #endregion

        #region Constructors

        /// <summary>
        /// readingFolderPath, versionFileName, companyName and productName go to the base class.
        /// The three version strings are parsed here and throw ArgumentException if malformed.
        /// </summary>
        public FileUpgradeManager(string readingFolderPath, string productName, string companyName, string productVersion,
                                  string userPatchVersion, string businessPatchVersion, bool businessPatchOnly, string installPath, string versionFileName)
            : base(readingFolderPath, versionFileName, companyName, productName)
        {
            this.currentProductVersion = new ExtendedAppVersion(productVersion);
            this.userPatchVersion = new ExtendedAppVersion(userPatchVersion);
            this.businessPatchVersion = new ExtendedAppVersion(businessPatchVersion);
            this.businessPatchOnly = businessPatchOnly;
            this.rootInstallPath = installPath;
        }
        #endregion

        #region public methods

        public override int Run()
        {
            int processReturnCode = -1;
            // versionFileName is used as a search pattern in the top level of the reading folder,
            // and the first match is taken. Null means nothing was found, and Run returns -1.
            string fileName = Directory.GetFiles(readingFolderPath, versionFileName, SearchOption.TopDirectoryOnly).FirstOrDefault();
            SupdtLogger.FileLogger.InfoFormat("VersionFile : {0}", fileName);
            if (fileName != null)
            {
                var versionFile = XDocument.Load(fileName);
                var patchElementList = new List<XElement>();
                // Each child of fileUpgradeList must have numVers and patchVersion. A missing one
                // throws NullReferenceException and a malformed one throws ArgumentException; this
                // loop is outside the try below, so both propagate to the caller.
                foreach (var fileUpgradeElement in versionFile.Root.Element("fileUpgradeList").Elements())
                {
                    var updateVersion = new ExtendedAppVersion(fileUpgradeElement.Element("numVers").Value);
                    var patchVersion = new ExtendedAppVersion(fileUpgradeElement.Element("patchVersion").Value);

                    // Matches on major.minor.build.prototype only, so an entry with numVers
                    // 2.1.0.7.9 still targets an installed 2.1.0.7.3.
                    if (updateVersion.GetVersionOnFourDigits() == currentProductVersion.GetVersionOnFourDigits())
                    {
                        bool isCommercialPatch = false;
                        // A missing or unparsable isCommercialPatch leaves the flag false, because
                        // TryParse writes false on failure.
                        if (fileUpgradeElement.Element("isCommercialPatch") != null)
                        {
                            bool.TryParse(fileUpgradeElement.Element("isCommercialPatch").Value, out isCommercialPatch);
                        }
                        
                        bool isUserPatch = false;
                        ExtendedAppVersion currentLocalVersion;
                        // Chooses the installed version this patch is measured against. Commercial
                        // patches use the business patch version, a patchLevel of "User" in any
                        // case uses the user patch version, and every other entry uses the product
                        // version.
                        if (!isCommercialPatch)
                        {
                            if (fileUpgradeElement.Element("patchLevel") != null)
                            {
                                isUserPatch = fileUpgradeElement.Element("patchLevel").Value.Equals("User", StringComparison.InvariantCultureIgnoreCase);
                            }
                            currentLocalVersion = isUserPatch ? this.userPatchVersion : this.currentProductVersion;
                        }
                        else
                        {
                            isUserPatch = false;
                            currentLocalVersion = this.businessPatchVersion;
                        }


                        // Example: with installed product 2.1.0.7.3, an entry whose patchVersion
                        // is 2.1.0.7.5 and which has no patchLevel is kept, since 5 > 3, unless
                        // businessPatchOnly is set.
                        if (patchVersion > currentLocalVersion && (!this.businessPatchOnly || isCommercialPatch))
                        {
                            // Inserts into a list kept in ascending PatchNumber order, comparing
                            // PatchNumber only. Example: with list numbers [2,5] and a new 3, j
                            // moves past 2 and stops at 5, so the entry goes in at index 1, giving
                            // [2,3,5]. A new 7 runs j to the end and is appended, a new 1 stays at
                            // index 0, and an equal number is placed before the existing one.
                            if (patchElementList.Count() > 0)
                            {
                                var j = 0;
                                var element = GetPatchVersion(patchElementList[0]);
                                while (j < patchElementList.Count && (patchVersion.PatchNumber > element.PatchNumber))
                                {
                                    element = GetPatchVersion(patchElementList[j]);
                                    if (patchVersion.PatchNumber > element.PatchNumber)
                                        j++;                                    
                                }
                                if (j == patchElementList.Count)                                
                                    patchElementList.Add(fileUpgradeElement);                                
                                else                                
                                    patchElementList.Insert(j, fileUpgradeElement);
                                                                    
                            }
                            else
                                patchElementList.Add(fileUpgradeElement);
                            
                        }
                    }
                }

                SupdtLogger.FileLogger.InfoFormat("{0} patches detected.", patchElementList.Count);
                // When no patch is due, nothing is extracted or shown, and this case also returns
                // 0.
                if (patchElementList.Any())
                {
                    try
                    {
                        // One extract folder is created and reused for every patch, and it is
                        // emptied after each one.
                        CreateTemporaryExtractFolder();
                        SupdtLogger.FileLogger.Info("CreateTemporaryExtractFolder OK");

                        // Collects the versions of non-commercial patches for the success
                        // notification.
                        var str = new StringBuilder("New patches installed").Append(Environment.NewLine);

                        // Patches are installed lowest patch number first. An exception stops the
                        // loop, and the patches before it stay applied with their version updates
                        // already made.
                        foreach (var upgradeElement in patchElementList)
                        {
                            SupdtLogger.FileLogger.InfoFormat("Beginning installation of patch {0}",
                                                          upgradeElement.Element("patchVersion").Value);

                            bool isCommercialPatch = false;
                            if (upgradeElement.Element("isCommercialPatch") != null)
                            {
                                bool.TryParse(upgradeElement.Element("isCommercialPatch").Value, out isCommercialPatch);
                            }

                            // archiveFile names a zip in the reading folder, which is unpacked
                            // into the extract folder, overwriting existing files.
                            ExtractZipFile(readingFolderPath, upgradeElement.Element("archiveFile").Value, extractFolderPath);


                            bool isUserPatch = false;
                            if (!isCommercialPatch)
                            {
                                str.AppendLine(upgradeElement.Element("patchVersion").Value);
                                

                                if (upgradeElement.Element("patchLevel") != null)
                                {
                                    isUserPatch = upgradeElement.Element("patchLevel").Value.Equals("User", StringComparison.InvariantCultureIgnoreCase);
                                }

                            }

                            // content.xml must be at the top of the extracted archive. Without it,
                            // a FileNotFoundException ends the whole run through the first catch
                            // below.
                            var content = Directory.GetFiles(extractFolderPath, "content.xml", SearchOption.TopDirectoryOnly).FirstOrDefault();
                            if (content != null)
                            {
                                // Upgrade either returns true or throws, so the version is
                                // recorded only after every listed file has been copied.
                                if (Upgrade(content, isCommercialPatch))
                                {
                                    // A commercial patch updates the business patch version; any
                                    // other patch updates the application version, as a user patch
                                    // when patchLevel is User.
                                    if (isCommercialPatch)                                    
                                        UpdateBusinessPatchVersion(upgradeElement.Element("patchVersion").Value);                                    
                                    else                                    
                                        UpdateApplicationVersion(upgradeElement.Element("patchVersion").Value, isUserPatch);                                    
                                }
                            }
                            else
                            {
                                SupdtLogger.FileLogger.Error("content.xml not found");
                                throw new FileNotFoundException("content.xml not found");
                            }

                            // Emptying the extract folder between patches keeps files from one
                            // archive from being found by the name searches while the next archive
                            // is processed.
                            ClearFolderContent(extractFolderPath);
                        }
                        // The dialog is modal, so Run waits until the form closes itself.
                        if (!this.businessPatchOnly)
                        {
                            SupdtLogger.FileLogger.Info("Pop notification: "+str.ToString());
                            var notification = new NotificationForm { NotificationText = str.ToString() };
                            notification.ShowDialog();
                            notification.Dispose();
                        }
                        // Runs only after every patch succeeded. It also removes the version file
                        // and the archives, so the next run does not find these patches again.
                        ClearFolderContent(readingFolderPath);

                        // 0 is reached only when every due patch was installed and both folders
                        // were cleared.
                        processReturnCode = 0;
                    }
                    catch (FileNotFoundException ex)
                    {
                        // A missing content.xml or listed file ends up here. Its message is shown
                        // unchanged, on the orange error colour, and the return code stays -1.
                        if (!this.businessPatchOnly)
                        {
                            SupdtLogger.FileLogger.Error("Pop notification: "+ex.Message);
                            var notification = new NotificationForm { BackColor = Color.FromArgb(235, 91, 37), NotificationText = ex.Message };
                            notification.ShowDialog();
                            notification.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any other failure ends up here, including one from clearing a folder. It
                        // is shown with a prompt to check the logs, and the return code stays -1.
                        if (!this.businessPatchOnly)
                        {
                            SupdtLogger.FileLogger.Error("Pop notification: "+ex.Message);
                            var notification = new NotificationForm { BackColor = Color.FromArgb(235, 91, 37), NotificationText = "Error during patches installation. Please check install logs.\r\n" + ex.Message };
                            notification.ShowDialog();
                            notification.Dispose();
                        }
                    }
                    finally
                    {
                        //If there is an error in the finally, the exception will be thrown
                        DeleteTemporaryExtractFolder();
                    }
                }
                else
                {
                    SupdtLogger.FileLogger.Info("Version up to date");
                    processReturnCode = 0;
                }
            }
            else
            {
                // Run returns -1 in this case.
                SupdtLogger.FileLogger.Error(versionFileName+" not found in reading folder");
            }

            return processReturnCode;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Reads the children of the content element under the root of content.xml. Element names
        /// are compared in lower case: file and archiveFile are handled and any other name is
        /// skipped. The method returns true or throws from a copy.
        /// </summary>
        private bool Upgrade(string upgradeInstructionFile, bool isCommercial)
        {
            var content = XDocument.Load(upgradeInstructionFile);
            
            SupdtLogger.FileLogger.Info("Loading of content.xml OK");

            var lstFiles = content.Root.Element("content").Elements().ToList();
            foreach (var upgradeElement in lstFiles)
            {
                switch (upgradeElement.Name.ToString().ToLower())
                {
                    case "file":
                        SimpleCopyFile(upgradeElement, upgradeInstructionFile, isCommercial);
                        break;
                    case "archivefile":
                        ArchiveCopyFile(upgradeElement, upgradeInstructionFile, isCommercial);
                        break;

                }
            }
            return true;
        }

        /// <summary>
        /// The name element is a search pattern in the extract folder's top level, and the first
        /// match is copied under its own name, overwriting any existing file. targetDir may contain
        /// %VAR% parts. For commercial patches, content.xml is copied next to the file as well. No
        /// match throws FileNotFoundException; otherwise the method returns true.
        /// </summary>
        private bool SimpleCopyFile(XElement item, string upgradeInstructionFile, bool isCommercial)
        {
            var filePath = Directory.GetFiles(extractFolderPath, item.Element("name").Value, SearchOption.TopDirectoryOnly).FirstOrDefault();
            var targetDir = item.Element("targetDir").Value;
            if (filePath != null)
            {
                var fileSent = new FileInfo(filePath);
                var destinationFolder = BuildCopyDestinationFolderPath(targetDir);

                if (!Directory.Exists(destinationFolder))
                {
                    Directory.CreateDirectory(destinationFolder);

                }
                File.Copy(filePath, Path.Combine(destinationFolder, fileSent.Name), true);
                SupdtLogger.FileLogger.Info(filePath + " has been copied to " + destinationFolder);
                if (isCommercial)
                {
                    var fileInfo = new FileInfo(upgradeInstructionFile);
                    File.Copy(upgradeInstructionFile, Path.Combine(destinationFolder, fileInfo.Name), true);
                    SupdtLogger.FileLogger.Info(upgradeInstructionFile + " has been copied to " + destinationFolder);
                }
            }
            else
            {

                throw new FileNotFoundException(
                    string.Format("Error : the file {0} described in Context.xml can't be found in the archive.",
                                  item.Element("name").Value), item.Element("name").Value);
            }
            return true;
        }

        /// <summary>
        /// Copies the archive like a plain file. If the Extract attribute is Yes, in any case, it
        /// is unzipped in place in the target folder; if Delete is Yes, the copied zip is then
        /// removed. Extraction has to come first, because both steps use the copied file.
        /// </summary>
        private void ArchiveCopyFile(XElement item, string upgradeInstructionFile, bool isCommercial)
        {
            if (SimpleCopyFile(item, upgradeInstructionFile, isCommercial))
            {
                var extractArchive = item.Attribute("Extract") != null && item.Attribute("Extract").Value.Equals("Yes", StringComparison.InvariantCultureIgnoreCase);
                var deleteArchive = item.Attribute("Delete") != null && item.Attribute("Delete").Value.Equals("Yes", StringComparison.InvariantCultureIgnoreCase);

                // Repeats SimpleCopyFile's search to get the name of the archive that was copied.
                var fileSent = new FileInfo(System.IO.Directory.GetFiles(extractFolderPath, item.Element("name").Value, SearchOption.TopDirectoryOnly).FirstOrDefault());
                var targetDir = item.Element("targetDir").Value;
                var destinationFolder = BuildCopyDestinationFolderPath(targetDir);
                if (extractArchive)
                {

                    ExtractZipFile(destinationFolder, fileSent.Name, destinationFolder);

                }
                if (deleteArchive)
                {
                    File.Delete(Path.Combine(destinationFolder, fileSent.Name));
                }
            }

        }

        private String BuildZipFolderPath(String relativeZipFilePath)
        {
            String builtPath;
            var zipFilePath = relativeZipFilePath.Remove(0, 2);
            var zipFolderName = zipFilePath.Substring(0, zipFilePath.Length - 4);            
            builtPath = Path.Combine(extractFolderPath, zipFolderName);
            return builtPath;
        }

        /// <summary>
        /// This method rebuilds a path from a path containing environment variables between %%.
        /// If a path is for example %AppDrive%\UserFolder, the string returned will be the value 
        /// of the environment variable %AppDrive% + "\UserFolder"
        /// </summary>
        /// <param name="path">the path containing the variable</param>
        /// <returns>the built path</returns>
        private string BuildCopyDestinationFolderPath(string path)
        {
            // Splitting on % puts variable names at odd indices. escape flips on every piece,
            // empty ones included, so it follows that parity. Example: C:\%X%\Logs splits into
            // C:\, X and \Logs; the first and last pieces are appended as they are and X is
            // replaced by its value. An unset or empty variable throws, and a path without % is
            // returned unchanged.
            var copiedPath = path;
            if (copiedPath.Contains('%'))
            {
                var subPaths = copiedPath.Split(new char[] { '%' });
                copiedPath = string.Empty;
                var escape = false;
                foreach (var subpath in subPaths)
                {
                    if (!string.IsNullOrEmpty(subpath))
                    {
                        if (escape)
                        {
                            var envVar = Environment.GetEnvironmentVariable(subpath);
                            if (!string.IsNullOrEmpty(envVar))
                                copiedPath += envVar;
                            else
                                throw new Exception(
                                    string.Format("Environment variable \"{0}\" used in path \"{1}\" not found.",
                                                  subpath,
                                                  path));
                        }
                        else
                            copiedPath += subpath;
                    }

                    escape = !escape;
                }
            }
            // Logs only when a substitution changed the path.
            if (path != copiedPath)
                SupdtLogger.FileLogger.Info("Path \"" + path + "\" converted to \"" + copiedPath + "\"");


            return copiedPath;

        }

        /// <summary>
        /// Opens the zip at sourceFolder plus zipFileName with DotNetZip and extracts every entry
        /// into destinationFolder, silently overwriting existing files.
        /// </summary>
        private static void ExtractZipFile(string sourceFolder, string zipFileName, string destinationFolder)
        {
            var sourceFolderPath = Path.Combine(sourceFolder, zipFileName);
            if (sourceFolderPath != null)
                using (var zip = ZipFile.Read(sourceFolderPath))
                {

                    zip.ExtractAll(destinationFolder, ExtractExistingFileAction.OverwriteSilently);
                }
        }

        /// <summary>
        /// Deletes the files and subfolders of folderPath but keeps the folder itself. Any failure
        /// is logged and rethrown, so inside Run it ends the patch loop.
        /// </summary>
        private void ClearFolderContent(string folderPath)
        {
            try
            {
                var dirInfo = new DirectoryInfo(folderPath);
                foreach (FileInfo file in dirInfo.GetFiles())
                {
                    file.Delete();
                }
                foreach (DirectoryInfo subfolder in dirInfo.GetDirectories())
                {
                    subfolder.Delete(true);
                }

            }
            catch (Exception)
            {
                SupdtLogger.FileLogger.Error("An error occured while deleting " + folderPath + " content");
                throw;
            }
        }

        /// <summary>
        /// Parses the patchVersion of a fileUpgradeList entry for the ordering in Run.
        /// </summary>
        private ExtendedAppVersion GetPatchVersion(XElement FileUpgradeElement)
        {
            return new ExtendedAppVersion(FileUpgradeElement.Element("patchVersion").Value);//Patch version
        }
        #endregion
    }

    #endregion
}

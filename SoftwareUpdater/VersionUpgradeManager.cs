/*
 * Starts the major-upgrade setup program named in the version file found in the reading folder.
 * Run loads that XML, takes the first entry under majorUpgradeList, and resolves its setupFile
 * relative to the reading folder. The setup is launched only if the resolved path stays inside
 * that folder and the file exists. In async mode Run returns 0 as soon as the process starts.
 * Otherwise it waits for the process and returns its exit code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using SoftwareUpdater.Logging;

namespace SoftwareUpdater
{
    public class VersionUpgradeManager : UpgradeManagers.UpgradeManagerBase
    {
        /// <summary>
        /// When true, Run does not wait for the setup process to finish.
        /// </summary>
        private bool isAsyncMode;

        public VersionUpgradeManager(string readingFolderPath, string versionFileName, string companyName, string product, bool isAsyncMode)
            : base(readingFolderPath, versionFileName, companyName, product)
        {
            this.isAsyncMode = isAsyncMode;
        }

        public override int Run()
        {
            // Stays -1 when the version file is missing, the list is empty, or the setup path is
            // rejected.
            int exitCode = -1;
            // Only the top level of the folder is searched, and only the first match is used.
            var versionFile = Directory.GetFiles(readingFolderPath, versionFileName, SearchOption.TopDirectoryOnly).FirstOrDefault();
            if (versionFile != null)
            {
                XDocument versionInfo = XDocument.Load(versionFile);
                if (versionInfo.Root.Element(SoftwareUpdater.VersionFileNodes.MajorUpgradeList).Elements().Any())
                {
                    // Drops the first two characters of the value; for example ".\setup.exe"
                    // becomes "setup.exe".
                    string majorSetupFile = versionInfo.Root.Element(SoftwareUpdater.VersionFileNodes.MajorUpgradeList).Elements().First().Element(SoftwareUpdater.VersionFileNodes.SetupFile).Value.Remove(0, 2);
                    // GetFullPath collapses ".." segments, so the containment check sees the real
                    // target path.
                    string setupFilePath = Path.GetFullPath(Path.Combine(readingFolderPath, majorSetupFile));
                    if (!string.IsNullOrEmpty(majorSetupFile) && IsInsideFolder(readingFolderPath, setupFilePath) && File.Exists(setupFilePath))
                    {
                        // The working directory is the setup's own folder, so relative paths used
                        // by the setup resolve there.
                        using (var upgradeProcess = Process.Start(new ProcessStartInfo { FileName = setupFilePath, WorkingDirectory = Path.GetDirectoryName(setupFilePath) }))
                        {
                            if (isAsyncMode)
                                exitCode = 0;
                            else
                            {
                                // Blocks until the setup exits, so the returned code reflects the
                                // whole installation.
                                upgradeProcess.WaitForExit();
                                exitCode = upgradeProcess.ExitCode;
                            }
                        }
                    }
                }
                else
                    SupdtLogger.FileLogger.Info("Setup file not found in reading folder");
            }
            else
                SupdtLogger.FileLogger.Info(versionFileName + " not found in reading folder");
            return exitCode;
        }

        private static bool IsInsideFolder(string folder, string fullPath)
        {
            string baseFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase);
        }
    }
}

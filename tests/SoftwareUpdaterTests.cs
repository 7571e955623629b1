/*
 * Tests SoftwareUpdater.exe, found beside the test assembly, by starting it with positional
 * arguments and checking the files, recorded versions and exit code afterwards. Patch mode
 * installs the listed patches newer than the given version, a missing archive gives a non-zero
 * exit and keeps the versions file, and setup mode starts the setup in its own folder and returns.
 * The helpers build patch archives and fileUpgrade entries that UpgradeTests wraps into a versions
 * file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Ionic.Zip;
using SoftwareUpgrade.Models;
using Xunit;

namespace Tests
{
    public class SoftwareUpdaterTests
    {
        internal static readonly string UpdaterPath = Path.Combine(Path.GetDirectoryName(typeof(SoftwareUpdaterTests).Assembly.Location), "SoftwareUpdater.exe");

        /// <summary>
        /// Writes a patch archive holding content.xml and one file to copy into targetDir.
        /// </summary>
        internal static void WritePatch(string zipPath, string fileName, string targetDir)
        {
            using (var zip = new ZipFile())
            {
                // content.xml names the file and the folder it is copied into, and the file's
                // content is always "patched".
                zip.AddEntry("content.xml", "<patch><content><file><name>" + fileName + "</name><targetDir>" + targetDir + "</targetDir></file></content></patch>");
                zip.AddEntry(fileName, "patched");
                zip.Save(zipPath);
            }
        }

        /// <summary>
        /// Only the two version fields, the archive and the patch level vary; the release note,
        /// criticity and commercial flag are fixed.
        /// </summary>
        internal static string FileUpgrade(string numVers, string patchVersion, string archive, string level)
        {
            return "<fileUpgrade><numVers>" + numVers + "</numVers><patchVersion>" + patchVersion + "</patchVersion><archiveFile>" + archive
                + "</archiveFile><releaseNoteFile>notes.txt</releaseNoteFile><criticityLevel>Mandatory</criticityLevel><isCommercialPatch>false</isCommercialPatch><patchLevel>"
                + level + "</patchLevel></fileUpgrade>";
        }

        internal static int RunUpdater(string arguments)
        {
            using (Process updater = Process.Start(new ProcessStartInfo(UpdaterPath, arguments) { UseShellExecute = false }))
            {
                // The two-minute bound fails the test instead of hanging it if the updater never
                // exits.
                Assert.True(updater.WaitForExit(120000));
                return updater.ExitCode;
            }
        }

        [Fact]
        public void Patch_mode_installs_the_newer_patches_and_records_the_version()
        {
            using (var dir = new TestFolder())
            {
                string company = "Co" + Guid.NewGuid().ToString("N"), product = "Product";
                string download = Path.Combine(dir.Path, "FileUpgrades");
                string target = Path.Combine(dir.Path, "install");
                Directory.CreateDirectory(download);
                WritePatch(Path.Combine(download, "patch1.zip"), "lib.dll", target);
                WritePatch(Path.Combine(download, "old.zip"), "old.dll", target);
                File.WriteAllText(Path.Combine(download, "Versions.xml"), UpgradeTests.Versions(UpgradeTests.FileUpgrades(
                    FileUpgrade("1.0.0.0", "1.0.0.0.1", "patch1.zip", "Program"),
                    FileUpgrade("1.0.0.0", "1.0.0.0.0", "old.zip", "Program"),
                    FileUpgrade("0.9.0.0", "0.9.0.0.4", "other.zip", "Program"))));

                // The updater waits for the upgraded program to end.
                using (Process program = Process.Start("sleep", "6"))
                {
                    // The first argument is the sleeping process's id. Each folder is passed with
                    // two trailing backslashes before its closing quote.
                    Assert.Equal(0, RunUpdater(string.Format("{4} \"{0}\\\\\" \"{1}\\\\\" Versions.xml 0 1.0.0.0.0 1.0.0.0.0 1.0.0.0.0 \"{2}\" \"{3}\" False 0",
                        target, download, company, product, program.Id)));
                    // HasExited shows that the updater did not return before that process ended.
                    Assert.True(program.HasExited);
                }
                Assert.Equal("patched", File.ReadAllText(Path.Combine(target, "lib.dll")));
                Assert.False(File.Exists(Path.Combine(target, "old.dll")));
                var versions = new ProgramAppVersions(company, product);
                versions.Read();
                // The recorded extended version becomes the version of the installed patch.
                Assert.Equal("1.0.0.0.1", versions.ExtendedApplicationVersion);
                // A successful run empties the download folder, while the failing run below keeps
                // Versions.xml.
                Assert.Empty(Directory.GetFileSystemEntries(download));
            }
        }

        [Fact]
        public void A_missing_archive_ends_with_an_error_and_keeps_the_download()
        {
            using (var dir = new TestFolder())
            {
                string download = Path.Combine(dir.Path, "FileUpgrades");
                Directory.CreateDirectory(download);
                File.WriteAllText(Path.Combine(download, "Versions.xml"),
                    UpgradeTests.Versions(UpgradeTests.FileUpgrades(FileUpgrade("1.0.0.0", "1.0.0.0.1", "missing.zip", "User"))));

                // The first argument here is -1 in place of a process id.
                Assert.NotEqual(0, RunUpdater(string.Format("-1 \"{0}\" \"{1}\" Versions.xml 0 1.0.0.0.0 1.0.0.0.0 1.0.0.0.0 Co{2} Product False 0",
                    dir.Path, download, Guid.NewGuid().ToString("N"))));
                Assert.True(File.Exists(Path.Combine(download, "Versions.xml")));
            }
        }

        [Fact]
        public void Setup_mode_started_detached_launches_the_setup_in_its_folder_and_returns()
        {
            using (var dir = new TestFolder())
            {
                string download = Path.Combine(dir.Path, "Setup");
                Directory.CreateDirectory(download);
                UpgradeTests.WriteSetup(Path.Combine(download, "setup.exe"));
                File.WriteAllText(Path.Combine(download, "Versions.xml"), UpgradeTests.Versions(UpgradeTests.MajorUpgrade("2.0.0.0", "./setup.exe", "")));

                Assert.Equal(0, RunUpdater(string.Format("-1 \"{0}\\\\\" \"{1}\\\\\" Versions.xml 1 1.0.0.0.0 1.0.0.0.0 1.0.0.0.0 Co Product False 1", dir.Path, download)));
                string ran = Path.Combine(download, "ran.txt");
                // The setup runs detached, so the test polls for its marker file for up to 30
                // seconds, in 60 tries of 500 ms each.
                for (int i = 0; i < 60 && !File.Exists(ran); i++)
                    Thread.Sleep(500);
                // The marker holds the folder the setup ran in, which must be the download folder.
                Assert.Equal(download, File.ReadAllText(ran));
            }
        }
    }
}

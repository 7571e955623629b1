/*
 * Drives the software upgrade library the way a host application does. The version files are
 * served either over HTTP by TestServer or from a local folder used as a site. Small string
 * builders assemble Versions.xml from major-upgrade and file-patch entries. Compile builds
 * throwaway executables: a setup program, and a host that runs a silent upgrade in its own
 * process. Every test uses a fresh company name, so version records kept per company and product
 * do not carry over between tests. The dialog tests run the upgrade on an STA thread, find the
 * patches window among the open forms and click its buttons through Invoke.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using Encryption.AsymetricKey;
using Microsoft.CSharp;
using SoftwareUpgrade.BusinessObject.Upgrade;
using SoftwareUpgrade.Models;
using ValneTia;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Version checks and upgrade runs as a host application makes them.
    /// </summary>
    public class UpgradeTests
    {
        /// <summary>
        /// Wraps lists that are already built in the root element of the version file.
        /// </summary>
        internal static string Versions(string lists)
        {
            return "<software-versions>" + lists + "</software-versions>";
        }

        /// <summary>
        /// Builds a single Mandatory major upgrade whose release note is notes.txt; md5 goes into
        /// the MD5 attribute of setupFile.
        /// </summary>
        internal static string MajorUpgrade(string numVers, string setupFile, string md5)
        {
            return "<majorUpgradeList><majorUpgrade><numVers>" + numVers + "</numVers><setupFile MD5=\"" + md5 + "\">" + setupFile
                + "</setupFile><setupParams></setupParams><releaseNoteFile>notes.txt</releaseNoteFile><criticityLevel>Mandatory</criticityLevel></majorUpgrade></majorUpgradeList>";
        }

        /// <summary>
        /// Concatenates file-upgrade elements, such as those from SoftwareUpdaterTests.FileUpgrade,
        /// into one list.
        /// </summary>
        internal static string FileUpgrades(params string[] fileUpgrades)
        {
            return "<fileUpgradeList>" + string.Concat(fileUpgrades) + "</fileUpgradeList>";
        }

        internal static void Compile(string path, string source, params string[] references)
        {
            // The references become the assembly paths the source compiles against;
            // GenerateExecutable with OutputAssembly writes an .exe to path.
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters(references) { GenerateExecutable = true, OutputAssembly = path }, source);
            // The Errors collection also holds warnings, so any warning fails the test here as
            // well.
            Assert.Empty(results.Errors);
        }

        /// <summary>
        /// A setup program that writes the folder it runs in to ran.txt there.
        /// </summary>
        internal static string WriteSetup(string path)
        {
            // The working directory written to ran.txt is what the setup test compares with the
            // Setup subfolder of the download folder.
            Compile(path, "class Setup { static void Main() { System.IO.File.WriteAllText(\"ran.txt\", System.Environment.CurrentDirectory); } }");
            // The MD5 of the compiled file is returned so it can go into the MD5 attribute of
            // setupFile.
            return MD5.ComputeHash(path, MD5.SourceType.File);
        }

        /// <summary>
        /// A host application, compiled once into the test folder beside SoftwareUpdater.exe: it
        /// checks the server in silent mode with LaunchAndWaitUpgradeProcess and prints the status
        /// and the install status.
        /// </summary>
        private static readonly Lazy<string> SilentHost = new Lazy<string>(() =>
        {
            // The host is written beside the updater, and the two assemblies it references are
            // taken from that same folder.
            string folder = Path.GetDirectoryName(SoftwareUpdaterTests.UpdaterPath);
            string host = Path.Combine(folder, "UpgradeHost.exe");
            // Arguments are company, server URL and install folder. The status enum and the
            // install status are printed with a space between them, e.g. "Stat_no_error 0", which
            // the tests compare as text.
            Compile(host, @"class Host { static void Main(string[] a) {
                var appMgr = new ValneTia.AppMgr(); appMgr.ApplicationSet(a[0]); appMgr.SoftwareUpgradeSet(a[1], ""user"", ""secret"", ""Versions.xml"");
                var upgrade = new SoftwareUpgrade.BusinessObject.Upgrade.BoSoftwareUpgradeFactory().GetNewInstance();
                upgrade.ParamsMgr.SetCompanyName(a[0]); upgrade.ParamsMgr.SetProductName(""Product""); upgrade.ParamsMgr.SetProductVersion(""1.0.0.0"");
                upgrade.ParamsMgr.SetProductInstallFolder(a[2]); upgrade.ParamsMgr.SetReplicationInstance(appMgr); upgrade.ParamsMgr.SetIsSilentMode(true);
                int installStatus; System.Console.Write(upgrade.LaunchAndWaitUpgradeProcess(true, out installStatus) + "" "" + installStatus); } }",
                Path.Combine(folder, "SoftwareUpgrade.dll"), Path.Combine(folder, "ValneTia.dll"));
            return host;
        });

        /// <summary>
        /// Runs the host started in its own folder, as the library expects.
        /// </summary>
        private static string RunSilentHost(string company, string url, string installFolder)
        {
            // The first use compiles the host, and later calls reuse the file.
            string host = SilentHost.Value;
            // Only the install folder is quoted, since company names and loopback URLs hold no
            // spaces. The working directory is set to the host's own folder.
            var start = new ProcessStartInfo(host, string.Format("{0} {1} \"{2}\"", company, url, installFolder))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = Path.GetDirectoryName(host)
            };
            using (var process = Process.Start(start))
            {
                // Output is read to the end before waiting, so the child cannot stall on a full
                // output pipe.
                string output = process.StandardOutput.ReadToEnd();
                // A run that takes longer than two minutes fails the test.
                Assert.True(process.WaitForExit(120000));
                return output;
            }
        }

        /// <summary>
        /// Builds a fresh upgrade object for the company and the product "Product" at version
        /// 1.0.0.0. The asserts fail the test at once if the company or product name is refused.
        /// </summary>
        private static ISoftwareUpgrade Upgrade(string company, string installFolder)
        {
            ISoftwareUpgrade upgrade = new BoSoftwareUpgradeFactory().GetNewInstance();
            Assert.True(upgrade.ParamsMgr.SetCompanyName(company));
            Assert.True(upgrade.ParamsMgr.SetProductName("Product"));
            upgrade.ParamsMgr.SetProductVersion("1.0.0.0");
            upgrade.ParamsMgr.SetProductInstallFolder(installFolder);
            return upgrade;
        }

        private static AppMgr Replication(string company, string url)
        {
            // Holds the server URL, the credentials and the version file name. The tests pass it
            // to SetReplicationInstance where the folder tests call AddWebSite.
            var appMgr = new AppMgr();
            appMgr.ApplicationSet(company);
            Assert.True(appMgr.SoftwareUpgradeSet(url, "user", "secret", "Versions.xml"));
            Assert.Equal(string.Empty, appMgr.ReplicatedDataFolderPath);
            return appMgr;
        }

        private static string NewCompany()
        {
            // "Co" plus 32 hex digits gives a name with no spaces, which RunSilentHost passes
            // unquoted.
            return "Co" + Guid.NewGuid().ToString("N");
        }

        [Fact]
        public void A_major_upgrade_is_found_on_the_server_with_its_grace_days()
        {
            using (var server = new TestServer())
            using (var dir = new TestFolder())
            {
                // Only the version status is checked here, so setup.exe can hold plain text.
                server.File("setup.exe", "setup");
                server.File("notes.txt", "What is new");
                server.File("Versions.xml", Versions(MajorUpgrade("2.0.0.0", "./setup.exe", "")));
                string company = NewCompany();
                ISoftwareUpgrade upgrade = Upgrade(company, dir.Path);
                upgrade.ParamsMgr.SetReplicationInstance(Replication(company, server.Url));

                int days;
                Assert.Equal(UpdateStatusCode.Stat_last_upgrade_found_on_server, upgrade.GetVersionStatus(out days));
                Assert.Equal(30, days);
                // GetInstance hands out one shared instance, unlike GetNewInstance used by
                // Upgrade.
                Assert.Same(new BoSoftwareUpgradeFactory().GetInstance(), new BoSoftwareUpgradeFactory().GetInstance());
            }
        }

        [Fact]
        public void Patches_found_in_a_folder_are_compared_with_the_version_of_their_level()
        {
            using (var dir = new TestFolder())
            {
                dir.File("user.zip", "zip");
                dir.File("advert.zip", "zip");
                dir.File("notes.txt", "notes");
                dir.File("Versions.xml", Versions(FileUpgrades(
                    SoftwareUpdaterTests.FileUpgrade("1.0.0.0", "1.0.0.0.1", "user.zip", "User"),
                    SoftwareUpdaterTests.FileUpgrade("1.0.0.0", "1.0.0.0.2", "advert.zip", "Program").Replace("<isCommercialPatch>false", "<isCommercialPatch>true"),
                    SoftwareUpdaterTests.FileUpgrade("0.9.0.0", "0.9.0.0.5", "user.zip", "Program"))));
                string company = NewCompany();
                ISoftwareUpgrade upgrade = Upgrade(company, dir.Path);
                // A local folder path serves as the site, so no server is needed.
                upgrade.ParamsMgr.AddWebSite(dir.Path);
                Assert.True(upgrade.ParamsMgr.SetVersionFileName("Versions.xml"));

                int days;
                Assert.Equal(UpdateStatusCode.Stat_last_file_upgrade_found_on_server, upgrade.GetVersionStatus(out days));
                Assert.Equal(30, days);

                var user = new UserAppVersions(company, "Product");
                user.Read();
                // Recording the User patch as installed still leaves the Program patch 1.0.0.0.2,
                // so the status does not change.
                user.ExtendedApplicationVersion = "1.0.0.0.1";
                user.Write();
                Assert.Equal(UpdateStatusCode.Stat_last_file_upgrade_found_on_server, ((BoSoftwareUpgrade)upgrade).VersionStatus());

                var program = new ProgramAppVersions(company, "Product");
                program.Read();
                // Once the business patch level also reads 1.0.0.0.2, nothing newer remains, and
                // days drops to 0.
                program.ExtentedBusinessPatchVersion = "1.0.0.0.2";
                program.Write();
                Assert.Equal(UpdateStatusCode.Stat_version_is_up_to_date, upgrade.GetVersionStatus(out days));
                Assert.Equal(0, days);
            }
        }

        [Fact]
        public void Missing_sites_bad_version_file_names_and_bad_version_numbers_are_reported()
        {
            using (var dir = new TestFolder())
            {
                ISoftwareUpgrade upgrade = Upgrade(NewCompany(), dir.Path);
                int days;
                // With no site added and no replication instance, the status and
                // LastExceptionMessage both name the missing site list.
                Assert.Equal(UpdateStatusCode.Err_Parameter_Missing_WebList, upgrade.GetVersionStatus(out days));
                Assert.Equal("Missing parameter list of web server", upgrade.LastExceptionMessage);

                upgrade.ParamsMgr.AddWebSite(dir.Path);
                // Versions.txt is refused by SetVersionFileName, and the next check then reports
                // an invalid or missing version file.
                Assert.False(upgrade.ParamsMgr.SetVersionFileName("Versions.txt"));
                Assert.Equal(UpdateStatusCode.Err_Parameter_Invalid_or_Missing_VersionFile, upgrade.GetVersionStatus(out days));

                // "1.0.0.0.x" has a fifth part that is not a number, which gives the
                // bad-version-number status once the file is found.
                dir.File("Versions.xml", Versions(FileUpgrades(SoftwareUpdaterTests.FileUpgrade("1.0.0.0", "1.0.0.0.x", "p.zip", "User"))));
                Assert.True(upgrade.ParamsMgr.SetVersionFileName("Versions.xml"));
                Assert.Equal(UpdateStatusCode.Err_load_XmlFile_bad_num_version, upgrade.GetVersionStatus(out days));
            }
        }

        [Fact]
        public void A_silent_upgrade_installs_the_patch_through_SoftwareUpdater()
        {
            using (var server = new TestServer())
            using (var dir = new TestFolder())
            {
                string install = Path.Combine(dir.Path, "install");
                // After the silent run, lib.dll in the install folder must hold "patched".
                SoftwareUpdaterTests.WritePatch(Path.Combine(server.Folder, "patch1.zip"), "lib.dll", install);
                server.File("notes.txt", "Fixes");
                server.File("Versions.xml", Versions(FileUpgrades(SoftwareUpdaterTests.FileUpgrade("1.0.0.0", "1.0.0.0.1", "patch1.zip", "Program"))));
                string company = NewCompany();

                // The status and install status come back as text on the host's standard output.
                Assert.Equal("Stat_no_error 0", RunSilentHost(company, server.Url, install));
                Assert.Equal("patched", File.ReadAllText(Path.Combine(install, "lib.dll")));
                ISoftwareUpgrade upgrade = Upgrade(company, install);
                upgrade.ParamsMgr.SetReplicationInstance(Replication(company, server.Url));
                int days;
                // A fresh upgrade object then finds nothing newer, so the installed patch level
                // was recorded under this company.
                Assert.Equal(UpdateStatusCode.Stat_version_is_up_to_date, upgrade.GetVersionStatus(out days));
            }
        }

        [Fact]
        public void A_silent_upgrade_downloads_and_runs_the_setup()
        {
            using (var server = new TestServer())
            using (var dir = new TestFolder())
            {
                // The hash of the compiled setup goes into the version file next to its name.
                string md5 = WriteSetup(Path.Combine(server.Folder, "setup.exe"));
                server.File("notes.txt", "Version 2");
                server.File("Versions.xml", Versions(MajorUpgrade("2.0.0.0", "./setup.exe", md5)));
                string company = NewCompany();

                Assert.Equal("Stat_no_error 0", RunSilentHost(company, server.Url, dir.Path));
                // The setup is expected to run in the Setup subfolder of the download folder;
                // ran.txt holds its working directory, so the two must match.
                string setupFolder = Path.Combine(Upgrade(company, dir.Path).ParamsMgr.DownloadFolder, "Setup");
                Assert.Equal(setupFolder, File.ReadAllText(Path.Combine(setupFolder, "ran.txt")));
            }
        }

        /// <summary>
        /// Runs the upgrade process on its own thread, as a host's user would, and presses a
        /// button of the patches dialog once it shows.
        /// </summary>
        private static UpdateStatusCode RunWithDialog(ISoftwareUpgrade upgrade, string button, string buttonText, out string releaseNotes)
        {
            // The worker thread writes status, and it is read only after Join.
            UpdateStatusCode status = UpdateStatusCode.Stat_no_error;
            var run = new Thread(() => status = upgrade.ExecUpgradeProcessEx(true));
            // Windows Forms dialogs need a single-threaded apartment, so the upgrade runs on its
            // own STA thread.
            run.SetApartmentState(ApartmentState.STA);
            run.Start();
            Form dialog = null;
            // Polls twice a second, for up to a minute, for a visible form named
            // frmPatchsVersionningInfo.
            for (int i = 0; i < 120 && dialog == null; i++)
            {
                Thread.Sleep(500);
                dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == "frmPatchsVersionningInfo" && f.Visible);
            }
            Assert.NotNull(dialog);
            string text = null, notes = null;
            // Controls are reached through Invoke because they belong to the worker thread that
            // created the dialog.
            dialog.Invoke((MethodInvoker)(() =>
            {
                notes = dialog.Controls["rtbReleaseNotes"].Text;
                // The caption is captured so the caller can check which label the same button
                // shows, e.g. "Later" or "Exit".
                text = dialog.Controls[button].Text;
                ((Button)dialog.Controls[button]).PerformClick();
            }));
            // Join waits for ExecUpgradeProcessEx to return once the click has closed the dialog.
            Assert.True(run.Join(60000));
            Assert.Equal(buttonText, text);
            releaseNotes = notes;
            return status;
        }

        [Fact]
        public void The_patches_dialog_installs_now_postpones_or_exits_once_the_grace_period_is_over()
        {
            using (var server = new TestServer())
            using (var dir = new TestFolder())
            {
                SoftwareUpdaterTests.WritePatch(Path.Combine(server.Folder, "patch1.zip"), "lib.dll", dir.Path);
                server.File("notes.txt", "Fixes printing");
                server.File("notes.pdf", "%PDF");
                // A release note that is neither text nor RTF is left out of the notes shown.
                server.File("Versions.xml", Versions(FileUpgrades(SoftwareUpdaterTests.FileUpgrade("1.0.0.0", "1.0.0.0.1", "patch1.zip", "Program"),
                    SoftwareUpdaterTests.FileUpgrade("1.0.0.0", "1.0.0.0.2", "patch1.zip", "Program").Replace("notes.txt", "notes.pdf"))));
                string company = NewCompany();
                ISoftwareUpgrade upgrade = Upgrade(company, dir.Path);
                upgrade.ParamsMgr.SetReplicationInstance(Replication(company, server.Url));
                int days;
                Assert.Equal(UpdateStatusCode.Stat_last_file_upgrade_found_on_server, upgrade.GetVersionStatus(out days));

                string notes;
                // Choosing Later cancels, and nothing is downloaded into the FileUpgrades folder.
                Assert.Equal(UpdateStatusCode.Stat_patch_installation_cancelled, RunWithDialog(upgrade, "btnCancel", "Later", out notes));
                Assert.StartsWith("Fixes printing", notes);
                Assert.False(File.Exists(Path.Combine(upgrade.ParamsMgr.DownloadFolder, "FileUpgrades", "patch1.zip")));

                // Choosing Install now downloads patch1.zip, and the status says the install waits
                // for the application to exit.
                Assert.Equal(UpdateStatusCode.Stat_waiting_application_termination_to_launch_patch_install, RunWithDialog(upgrade, "btnOk", "Install now", out notes));
                Assert.True(File.Exists(Path.Combine(upgrade.ParamsMgr.DownloadFolder, "FileUpgrades", "patch1.zip")));

                var user = new UserAppVersions(company, "Product");
                user.Read();
                // Backdating detection by 40 days passes the 30 grace days, so the cancel button
                // now reads "Exit" and the status asks the application to terminate. The invariant
                // culture keeps the stored date readable whatever the machine's locale.
                user.LastFileUpgradeDetectedOn = DateTime.Now.AddDays(-40).ToString(CultureInfo.InvariantCulture);
                user.Write();
                Assert.Equal(UpdateStatusCode.Stat_terminate_application_grace_period_expired, RunWithDialog(upgrade, "btnCancel", "Exit", out notes));
            }
        }
    }
}

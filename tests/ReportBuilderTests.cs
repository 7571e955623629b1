/*
 * Tests the report window's steps. A report is built through clsReportBuilder on a clsTrackerData,
 * its attachments are copied and renamed into a folder, and the report file is saved there. Drafts
 * are saved in the temp reports folder, listed by TempReportsListForm, reopened and updated.
 * Application and SendReport give each test a new application whose tracker folder is the test
 * folder, and SendingTests uses them as well.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Ionic.Zip;
using ReportBuilder;
using TrackerData;
using ValneTia;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The steps ReportBuiderForm takes with clsReportBuilder and clsTrackerData.
    /// </summary>
    public class ReportBuilderTests
    {
        /// <summary>
        /// A random application name keeps each test's settings and report folders separate.
        /// </summary>
        internal static AppMgr Application(TestFolder dir)
        {
            var appMgr = new AppMgr();
            appMgr.ApplicationSet("App_" + Guid.NewGuid().ToString("N"));
            appMgr.RemoteTrackerSet(dir.Path, "url.xml");
            return appMgr;
        }

        /// <summary>
        /// Only each item's text is filled in, and SendAttachedFiles takes the attachment paths
        /// from it.
        /// </summary>
        private static ListView Attachments(params string[] files)
        {
            var list = new ListView();
            foreach (string file in files)
                list.Items.Add(new ListViewItem(file));
            return list;
        }

        /// <summary>
        /// The Send button's steps for a report with one attachment; returns the report folder.
        /// </summary>
        internal static string SendReport(TestFolder dir, AppMgr appMgr)
        {
            var td = new clsTrackerData(clsTrackerData.ActionType.CreateReport, TrackerConfigTests.CreateConfig(dir, false));
            var rb = new clsReportBuilder(null, td, appMgr);
            string attachment = dir.File("my notes.txt", "notes");
            Assert.True(rb.HasAllowedExtension(attachment));
            // A .txt file is allowed and an .EXE file is refused.
            Assert.False(rb.HasAllowedExtension(dir.File("tool.EXE", "MZ")));

            td.Subject = "Crash on start";
            td.Description = "It stops at once";
            td.UpdateField("category", "Idea");
            // The report file name is appended to this path as it is, without Path.Combine.
            string path = rb.ReportFolderName();
            string err;
            Assert.True(rb.SendAttachedFiles(Attachments(attachment), path, out err), err);
            td.SaveReport(path + clsConfig.ReportShortFileName);
            // True now that one report folder is waiting in the reports folder.
            Assert.True(rb.ReportsNotSent());
            // Single fails the test unless exactly one report folder was written.
            return Directory.GetDirectories(appMgr.GetReportFolder()).Single();
        }

        [Fact]
        public void Send_writes_the_report_folder_with_attachments_and_the_application_files()
        {
            using (var dir = new TestFolder())
            {
                AppMgr appMgr = Application(dir);
                string folder = SendReport(dir, appMgr);

                Assert.StartsWith("Report_", Path.GetFileName(folder));
                string[] files = Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f).ToArray();
                Assert.Equal(3, files.Length);
                Assert.EndsWith("_DebugInfos.zip", files[0]);
                // The copied attachment loses its space and gains a prefix ending in an
                // underscore, as the debug zip's name does.
                Assert.EndsWith("_mynotes.txt", files[1]);
                Assert.Equal("info.xml", files[2]);
                using (var zip = ZipFile.Read(Path.Combine(folder, files[0])))
                    Assert.Contains(zip.Entries, e => e.FileName.EndsWith("app.log"));

                var sent = new clsTrackerData(clsTrackerData.ActionType.SendReport, Path.Combine(folder, "info.xml"));
                Assert.Equal("Crash on start", sent.Subject);
                Assert.Equal("Idea", sent.ReportFields.Find(f => f.Code == "category").Value);
                // GetFiles lists the attachment before the debug zip.
                Assert.Equal(new[] { files[1], files[0] }, sent.GetFiles().Select(f => f.Name));

                // Accented letters lose their accents; letters with no ASCII form become "_".
                var td = new clsTrackerData(clsTrackerData.ActionType.CreateReport, TrackerConfigTests.CreateConfig(dir, false));
                string err;
                Assert.True(new clsReportBuilder(null, td, appMgr).SendAttachedFiles(Attachments(dir.File("résumé Привет.txt", "cv")), dir.Path, out err), err);
                // Spaces are dropped, as with "my notes", so the six underscores after resume
                // stand for the six Cyrillic letters.
                Assert.EndsWith("_resume______.txt", td.GetFiles().Single().Name);
            }
        }

        [Fact]
        public void The_window_saves_a_draft_with_a_combo_left_unselected()
        {
            using (var dir = new TestFolder())
            {
                AppMgr appMgr = Application(dir);
                string config = TrackerConfigTests.CreateConfig(dir, false);
                var td = new clsTrackerData(clsTrackerData.ActionType.CreateConfig, config);
                // -1 leaves the combo with no selected value, which is the case the window must
                // still be able to save.
                Assert.True(td.SetFieldValues("category", new[] { "Bug", "Idea" }, -1));
                Assert.True(td.Save(config));

                using (var form = new ReportBuiderForm(config, appMgr))
                {
                    form.Show();
                    Control subject = form.Controls.Find("txtSubject", true).Single();
                    subject.Text = "Printing fails";
                    subject.Tag = true;
                    ((Button)form.Controls.Find("btnSave", true).Single()).PerformClick();
                }
                // The draft sits somewhere below the temp reports folder, so the search covers
                // subfolders, and exactly one draft must exist.
                string draft = Directory.GetFiles(appMgr.GetTempReportsFolder(), clsConfig.ReportShortFileName, SearchOption.AllDirectories).Single();
                Assert.Equal("Printing fails", clsTrackerData.DeserializeReportSubject(draft));
            }
        }

        [Fact]
        public void A_draft_is_saved_listed_opened_and_updated()
        {
            using (var dir = new TestFolder())
            {
                AppMgr appMgr = Application(dir);
                string config = TrackerConfigTests.CreateConfig(dir, false);
                var td = new clsTrackerData(clsTrackerData.ActionType.CreateReport, config);
                var rb = new clsReportBuilder(null, td, appMgr);
                string attachment = dir.File("trace.txt", "trace");

                td.Subject = "Draft about printing";
                // A draft goes into a folder under the temp reports folder rather than the reports
                // folder.
                string path = rb.TempReportFolderName();
                string draft = path + clsConfig.ReportShortFileName;
                string err;
                Assert.True(rb.SendAttachedFiles(Attachments(attachment), path, out err), err);
                td.SaveReport(draft);

                // Passing the draft's path makes the dialog select that draft, so SelectedFileName
                // returns the same path.
                using (var list = new TempReportsListForm(draft, appMgr.GetTempReportsFolder()))
                {
                    Assert.False(list.NoTempReport);
                    Assert.Equal("Draft about printing", clsTrackerData.DeserializeReportSubject(list.SelectedFileName));
                    draft = list.SelectedFileName;
                }
                // In the draft folder the attachment keeps its plain name.
                Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(draft), "trace.txt")));

                var reopened = new clsTrackerData(clsTrackerData.ActionType.CreateReport, config);
                System.Collections.Generic.List<clsFile> files;
                // OpenReport returns the saved report and fills files with its attachments, which
                // include the debug zip.
                clsReport report = reopened.OpenReport(draft, out files);
                Assert.Equal("Draft about printing", report.Subject);
                Assert.Contains(files, f => f.Name.EndsWith("trace.txt"));
                Assert.Contains(files, f => f.Name.EndsWith("DebugInfos.zip"));

                reopened.Subject = "Draft about printing, updated";
                // UpdateReport rewrites the same draft file, so the subject read back from it
                // changes.
                reopened.UpdateReport(draft, null);
                Assert.Equal("Draft about printing, updated", clsTrackerData.DeserializeReportSubject(draft));

                // A folder that does not exist gives an empty list, not an error.
                using (var empty = new TempReportsListForm(null, Path.Combine(dir.Path, "none")))
                    Assert.True(empty.NoTempReport);
            }
        }
    }
}

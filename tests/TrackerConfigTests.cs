/*
 * Tests the tracker configuration round trip. BaseConfig writes a base XML file, and CreateConfig
 * fills it through clsTrackerData in CreateConfig mode and saves it. The first test reads the
 * saved file back in CreateReport mode and checks it field by field. It then starts the report
 * builder on that file and waits for the builder to delete it. The second test checks that an
 * unknown field code and a missing file both throw.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using TrackerData;
using ValneTia;
using Xunit;

namespace Tests
{
    public class TrackerConfigTests
    {
        /// <summary>
        /// A base configuration as a host ships it: hidden application and user fields, one visible
        /// field with values, the application log files and a prohibited extension.
        /// </summary>
        internal static string BaseConfig(TestFolder dir)
        {
            // maintVersion is the only field that carries TestApp as its default value, and the
            // read-back test expects TestApp as CallingSoftware.
            return dir.File("base.xml", @"<?xml version=""1.0"" encoding=""utf-8""?>
<ReportConfig>
  <subject>Type a subject</subject>
  <description>Describe the problem</description>
  <Field><Code>maintVersion</Code><Label>Application</Label><Visible>False</Visible><Value><Code>TestApp</Code><Default>True</Default></Value></Field>
  <Field><Code>reportedVersion</Code><Label>Version</Label><Visible>False</Visible></Field>
  <Field><Code>userName</Code><Label>User</Label><Visible>False</Visible></Field>
  <Field><Code>userMail</Code><Label>Mail</Label><Visible>False</Visible></Field>
  <Field><Code>category</Code><Label>Category</Label><Visible>True</Visible>
    <Value><Code>Bug</Code><Default>True</Default></Value><Value><Code>Idea</Code><Default>False</Default></Value></Field>
  <ProhibitedExtension>exe</ProhibitedExtension>
</ReportConfig>");
        }

        /// <summary>
        /// The host's CreateConfig steps; returns the saved configuration file.
        /// </summary>
        internal static string CreateConfig(TestFolder dir, bool deleteAfterUse)
        {
            // A log file is written under logs so the *.log application-files pattern added below
            // has a file to match.
            dir.File(Path.Combine("logs", "app.log"), "log line");
            var td = new clsTrackerData(clsTrackerData.ActionType.CreateConfig, BaseConfig(dir));
            td.CallingSoftwareVersion = "2.1.0.3";
            td.UserName = "Jane";
            td.UserEmail = "jane@example.org";
            // Values are tab-separated and the last argument picks the default by index. Here 2
            // selects Question, a code the base file lacks, and the read-back asserts exactly
            // this.
            Assert.True(td.SetFieldValues("category", "Bug\tIdea\tQuestion", 2));
            td.Subject = "Subject to replace";
            td.DeleteAfterUse = deleteAfterUse;
            // The priority field is not in the base file and is added whole; the second clsValue
            // argument marks High as default.
            var priority = new clsField("priority", "Priority", true);
            priority.Values.Add(new clsValue("Low"));
            priority.Values.Add(new clsValue("High", true));
            td.AddAField(priority);
            td.AddAnAppFilesPattern(new clsAppFilesPattern(Path.Combine(dir.Path, "logs"), "*.log", false, 0));
            string config = Path.Combine(dir.Path, "config.xml");
            // Save reports success as a bool; the saved path is what the report side and the
            // builder read.
            Assert.True(td.Save(config));
            return config;
        }

        [Fact]
        public void A_configuration_is_created_and_the_report_window_reads_it()
        {
            using (var dir = new TestFolder())
            {
                string config = CreateConfig(dir, true);

                // CreateReport mode reads the saved file the way the report window would.
                var read = new clsTrackerData(clsTrackerData.ActionType.CreateReport, config);
                Assert.Equal("2.1.0.3", read.CallingSoftwareVersion);
                Assert.Equal("TestApp", read.CallingSoftware);
                Assert.Equal("Jane", read.UserName);
                Assert.Equal("Subject to replace", read.Subject);
                // CreateConfig(dir, true) set this flag, so it must survive the save.
                Assert.True(read.DeleteAfterUse);
                var category = read.Fields.Find(f => f.Code == "category");
                Assert.Equal(new[] { "Bug", "Idea", "Question" }, category.Values.ConvertAll(v => v.Code));
                Assert.Equal("Question", category.Values.Find(v => v.Default).Code);
                Assert.Equal("High", read.Fields.Find(f => f.Code == "priority").Values.Find(v => v.Default).Code);
                // ProhibitedExtensions comes from the ProhibitedExtension element of the base
                // file.
                Assert.Equal(new[] { "exe" }, read.ProhibitedExtensions);

                // ReportBuilder.exe is started beside the library, reads the configuration and,
                // as asked, deletes it.
                var appMgr = new AppMgr();
                // A GUID-based application name keeps this run's application settings apart from
                // other runs.
                appMgr.ApplicationSet("App_" + Guid.NewGuid().ToString("N"));
                appMgr.RemoteTrackerSet(dir.Path, "url.xml");
                // The process id of the started builder is returned; a positive value means it
                // started.
                int pid = new clsTrackerData(clsTrackerData.ActionType.CreateConfig, config).RunReportBuilderEx(config, appMgr);
                Assert.True(pid > 0);
                using (Process reportBuilder = Process.GetProcessById(pid))
                {
                    // Polls every 500 ms for up to 120 tries, about one minute, and stops as soon
                    // as the configuration file is gone.
                    for (int i = 0; i < 120 && File.Exists(config); i++)
                        Thread.Sleep(500);
                    // The builder must still be running when the file disappears; it is then
                    // killed so no process outlives the test.
                    Assert.False(reportBuilder.HasExited);
                    reportBuilder.Kill();
                }
                Assert.False(File.Exists(config));
            }
        }

        [Fact]
        public void A_field_that_does_not_exist_is_refused()
        {
            using (var dir = new TestFolder())
            {
                var td = new clsTrackerData(clsTrackerData.ActionType.CreateConfig, BaseConfig(dir));
                // Both cases throw the base Exception type; Assert.Throws requires that exact
                // type, so a subclass would fail the test.
                Assert.Throws<Exception>(() => td.SetFieldValue("noSuchField", "x"));
                Assert.Throws<Exception>(() => new clsTrackerData(clsTrackerData.ActionType.CreateConfig, Path.Combine(dir.Path, "missing.xml")));
            }
        }
    }
}

/*
 * Tests AppMgr settings. Values set through one instance are read back by a second instance with
 * the same name and appear in the ITBservice XML data. Setters refuse to act while no application
 * name is set.
 */
using System;
using System.IO;
using ValneTia;
using Xunit;

namespace Tests
{
    public class AppMgrTests
    {
        [Fact]
        public void Settings_persist_for_a_second_AppMgr_and_report_folders_are_created()
        {
            // A fresh name on each run keeps this entry apart from any other entry under
            // Applications.
            string name = "App_" + Guid.NewGuid().ToString("N");
            using (var dir = new TestFolder())
            {
                var first = new AppMgr();
                // The padded name is accepted, and the second instance finds it by the bare name,
                // so the name is trimmed.
                Assert.True(first.ApplicationSet(" " + name + " "));
                Assert.True(first.RemoteTrackerSet(dir.Path, "url.xml"));
                Assert.True(first.SoftwareUpgradeSet("http://127.0.0.1:8000/updates/", "user", "secret", "Versions.xml"));
                // The trailing slash given with the server address is not kept.
                Assert.Equal("http://127.0.0.1:8000/updates", first.UpgradeServer);
                Assert.True(first.NotificationSet("http://127.0.0.1:8000/notes", "user", "secret", "Notifications.xml"));

                var second = new AppMgr();
                Assert.True(second.ApplicationSet(name));
                // Both report folders are subfolders of the tracker folder, and they exist once
                // these getters have run.
                Assert.Equal(Path.Combine(dir.Path, "Reports"), second.GetReportFolder());
                Assert.True(Directory.Exists(Path.Combine(dir.Path, "Reports")));
                Assert.Equal(Path.Combine(dir.Path, "TempReports"), second.GetTempReportsFolder());
                Assert.True(Directory.Exists(Path.Combine(dir.Path, "TempReports")));

                var service = new ITBservice();
                var application = service.XmlDataRootNode.SelectSingleNode("Applications/" + name);
                Assert.Equal("url.xml", application.SelectSingleNode("RemoteTracker/UrlFile").InnerText);
                Assert.Equal("http://127.0.0.1:8000/updates", application.SelectSingleNode("SoftwareUpgrade/ServerURL").InnerText);
                Assert.Equal("Versions.xml", application.SelectSingleNode("SoftwareUpgrade/VersionsFileName").InnerText);
                Assert.Equal("Notifications.xml", application.SelectSingleNode("NotificationService/NotificationsFileName").InnerText);

                string notifications = second.ReplicatedNotificationFolderPath;
                // Notification data goes under the service data folder, in ReplicatedServerData,
                // then the application name, then Service.
                Assert.Equal(Path.Combine(service.DataFolderName, "ReplicatedServerData", name, "Service"), notifications);
                Assert.True(Directory.Exists(notifications));

                // Removing every setting removes the application from the file.
                Assert.True(second.RemoteTrackerSet(null, null));
                Assert.True(second.SoftwareUpgradeSet(null, null, null, null));
                Assert.True(second.NotificationSet(null, null, null, null));
                Assert.Null(new ITBservice().XmlDataRootNode.SelectSingleNode("Applications/" + name));
            }
        }

        [Fact]
        public void An_empty_application_name_is_refused()
        {
            var appMgr = new AppMgr();
            // A blank or null name fails, and after that every setter returns false and the report
            // folder is empty.
            Assert.False(appMgr.ApplicationSet("   "));
            Assert.False(appMgr.ApplicationSet(null));
            Assert.False(appMgr.RemoteTrackerSet(Path.GetTempPath(), "url.xml"));
            Assert.False(appMgr.SoftwareUpgradeSet("http://127.0.0.1/", "u", "p", "Versions.xml"));
            Assert.Equal(string.Empty, appMgr.GetReportFolder());

            // A version file name is required once a server is given.
            Assert.True(appMgr.ApplicationSet("App_" + Guid.NewGuid().ToString("N")));
            // No reports folder until the tracker folder is set.
            Assert.Equal(string.Empty, appMgr.GetReportFolder());
            // A blank versions file name is refused, while clearing all four values is accepted.
            Assert.False(appMgr.SoftwareUpgradeSet("http://127.0.0.1/", "u", "p", " "));
            Assert.True(appMgr.SoftwareUpgradeSet(null, null, null, null));
        }
    }
}

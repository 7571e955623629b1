/*
 * Tests reading a saved report back with ActionType.SendReport and turning it into a request
 * string and a file list. It then sends the report: connections come from a url file, the report
 * is posted and each file uploaded to a TestServer, and the report folder is deleted afterwards.
 */
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using TrackerData;
using ValneTia;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A sent report read back for sending, and sent to a tracker server on 127.0.0.1.
    /// </summary>
    public class SendingTests
    {
        private static string UrlFile(TestFolder dir, string url)
        {
            // Writes two connections. The second has no upload address, so GetConnections is
            // expected to drop it.
            return dir.File("url.xml", "<Connections><Connection><URL>" + url + "/report</URL><URLUpload>" + url + "/upload</URLUpload></Connection>"
                + "<Connection><URL>" + url + "/incomplete</URL></Connection></Connections>");
        }

        [Fact]
        public void A_report_gives_its_request_parameters_files_and_connections()
        {
            using (var dir = new TestFolder())
            {
                string folder = ReportBuilderTests.SendReport(dir, ReportBuilderTests.Application(dir));
                var td = new clsTrackerData(clsTrackerData.ActionType.SendReport, Path.Combine(folder, clsConfig.ReportShortFileName));

                Assert.Equal("Idea", td.ReportFields.Single(f => f.Code == "category").Value);
                // Values from the configuration, such as the user name, are carried into the
                // report fields.
                Assert.Equal("Jane", td.ReportFields.Single(f => f.Code == "userName").Value);
                clsFile notes = td.GetFiles().First();
                // 5 is the byte length of the notes attachment's content.
                Assert.Equal(5, notes.Size);
                string parameters = td.ReportRequestParameters;
                Assert.StartsWith("timestamp=", parameters);
                // The request is a string of name=value pairs joined by &, starting with a
                // timestamp.
                Assert.Contains("&subject=Crash on start&description=It stops at once&maintVersion=TestApp&reportedVersion=2.1.0.3&", parameters);
                // The files value lists each attachment as name@size followed by |. The debug
                // zip's size is read from disk because the test does not fix it.
                Assert.Contains("&category=Idea&priority=High&files=" + notes.Name + "@5|", parameters);
                Assert.EndsWith("_DebugInfos.zip@" + new FileInfo(Path.Combine(folder, td.GetFiles()[1].Name)).Length + "|", parameters);
                Assert.Equal(100, td.UploadTimout);
                // The upload timeout is available directly and through AttachedFilesParameters,
                // and both give 100.
                Assert.Equal(100, td.AttachedFilesParameters.UploadTimeout);
                Assert.Equal(3, td.AttachedFilesParameters.MaxAttachedFile);

                // A connection without an upload address is left out.
                clsConnection connection = td.GetConnections(UrlFile(dir, "http://127.0.0.1:8080")).Single();
                Assert.Equal("http://127.0.0.1:8080/report", connection.Url);
                Assert.Equal("http://127.0.0.1:8080/upload", connection.UrlUpload);
                // A url file with no proxy port gives 0.
                Assert.Equal(0, connection.ProxyPort);
            }
        }

        [Fact]
        public void Reports_are_posted_and_uploaded_to_the_server_then_deleted()
        {
            using (var server = new TestServer())
            using (var dir = new TestFolder())
            {
                AppMgr appMgr = ReportBuilderTests.Application(dir);
                ReportBuilderTests.SendReport(dir, appMgr);
                var reports = new clsReportsMgr(appMgr.GetReportFolder());
                Assert.Equal(1, reports.NbNotSentReports());
                string report = reports.ReportFolderNames().Single();
                // ConnectedToInternet is expected to be true exactly when some non-loopback
                // network interface is up.
                Assert.Equal(NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback),
                    reports.ConnectedToInternet());

                var td = new clsTrackerData(clsTrackerData.ActionType.SendReport, Path.Combine(report, clsConfig.ReportShortFileName));
                clsConnection connection = td.GetConnections(UrlFile(dir, server.Url)).Single();
                string response;
                Assert.True(reports.Post(connection, td.ReportRequestParameters, out response));
                Assert.Equal("OK", response);
                foreach (clsFile file in td.GetFiles())
                {
                    Assert.True(reports.Upload(connection, Path.Combine(report, file.Name), td.UploadTimout, out response), response);
                    Assert.Equal("OK", response);
                }
                var posts = server.Posts;
                // The server saw one post to /report followed by one upload per file, two in this
                // case.
                Assert.Equal(new[] { "/report", "/upload", "/upload" }, posts.Select(p => p.Key));
                Assert.Equal(td.ReportRequestParameters, posts[0].Value);
                // The first upload's body holds the notes attachment's content.
                Assert.Contains("notes", posts[1].Value);

                // An unreachable upload server is answered with the error.
                Assert.False(reports.Upload(new clsConnection(server.Url, "http://127.0.0.1:1/upload", null, 0), Path.Combine(report, "info.xml"), 5, out response));
                Assert.False(string.IsNullOrEmpty(response));

                // Deleting the folder removes it from the not-sent count.
                reports.DeleteReport(report);
                Assert.Equal(0, reports.NbNotSentReports());
            }
        }
    }
}

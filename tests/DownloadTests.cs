/*
 * Tests HttpDownloader against a local TestServer. The file's MD5 is computed first and passed
 * with the file name as a SignedFile. A matching digest yields the content; a checksum that
 * doesn't match yields false, null, an empty string or an error, and leaves no file behind.
 */
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using Encryption.AsymetricKey;
using ValneTia;
using ValneTia.Networking;
using Xunit;

namespace Tests
{
    public class DownloadTests
    {
        [Fact]
        public void A_file_is_downloaded_and_checked_and_a_wrong_checksum_is_refused()
        {
            using (var server = new TestServer())
            using (var dir = new TestFolder())
            {
                string md5 = MD5.ComputeHash(server.File("setup.bin", "setup content"), MD5.SourceType.File);
                var downloader = new HttpDownloader(server.Url, "user", "secret", false, 100);

                Assert.True(downloader.DownloadFile(new SignedFile("setup.bin", md5), dir.Path));
                Assert.Equal("setup content", File.ReadAllText(Path.Combine(dir.Path, "setup.bin")));
                // The third argument saves the download under another name, and with a wrong
                // digest that file must not exist afterwards.
                Assert.False(downloader.DownloadFile(new SignedFile("setup.bin", "0123456789ABCDEF0123456789ABCDEF"), dir.Path, "other.bin"));
                Assert.False(File.Exists(Path.Combine(dir.Path, "other.bin")));

                // A null checksum skips the check and still returns the content.
                using (var stream = downloader.DownloadFile(new SignedFile("setup.bin", null)))
                    Assert.Equal("setup content", new StreamReader(stream).ReadToEnd());
                using (var stream = downloader.DownloadFile(new SignedFile("setup.bin", md5)))
                    Assert.Equal("setup content", new StreamReader(stream).ReadToEnd());
                Assert.Null(downloader.DownloadFile(new SignedFile("setup.bin", "0123456789ABCDEF0123456789ABCDEF")));

                Assert.Equal("setup content", downloader.DownloadFileString(new SignedFile("setup.bin", md5)));
                Assert.Equal(string.Empty, downloader.DownloadFileString(new SignedFile("setup.bin", "0123456789ABCDEF0123456789ABCDEF")));

                // 13 is the length in bytes of "setup content".
                Assert.Equal(13, downloader.FileSize(server.Url + "/setup.bin"));
                Assert.True(downloader.IsResourceAccessible("setup.bin"));
                // A missing resource is not answered with false; the WebException surfaces with
                // its 404 status.
                var missing = Assert.Throws<WebException>(() => downloader.IsResourceAccessible("missing.bin"));
                Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)missing.Response).StatusCode);
            }
        }

        [Fact]
        public void The_asynchronous_download_reports_progress_and_completion()
        {
            using (var server = new TestServer())
            using (var dir = new TestFolder())
            {
                string md5 = MD5.ComputeHash(server.File("setup.bin", new string('x', 100000)), MD5.SourceType.File);
                // Runs once with the right digest and once with a wrong one. Each run gets a new
                // downloader and its own folder named after the checksum.
                foreach (string checksum in new[] { md5, "0123456789ABCDEF0123456789ABCDEF" })
                {
                    string target = Directory.CreateDirectory(Path.Combine(dir.Path, checksum)).FullName;
                    var downloader = new HttpDownloader(server.Url, false);
                    var completed = new ManualResetEventSlim();
                    AsyncCompletedEventArgs result = null;
                    int progress = -1;
                    downloader.DownloadFileAsync(new SignedFile("setup.bin", checksum), target, p => progress = p, e => { result = e; completed.Set(); });
                    // The completion callback sets the event. The 60-second bound makes a lost
                    // callback fail the test instead of hanging it.
                    Assert.True(completed.Wait(60000));
                    Assert.True(progress >= 0);
                    // A matching digest completes with no error and leaves the file in place; a
                    // mismatch reports an error and leaves no file.
                    Assert.Equal(checksum == md5, result.Error == null);
                    Assert.Equal(checksum == md5, File.Exists(Path.Combine(target, "setup.bin")));
                }
            }
        }
    }
}

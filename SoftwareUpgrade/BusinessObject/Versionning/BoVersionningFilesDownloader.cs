/*
 * Fetches versioning files from an update source that is either a web site, reached over HTTP with
 * the site's login and password, or a replication folder read straight from disk;
 * _webSite.IsAWebSite picks the branch in every method. Each call builds its own HttpDownloader or
 * progress dialog and disposes it before returning. The text, release-notes and size methods share
 * one error rule: an HTTP 404 is absorbed and the method returns its default, another WebException
 * becomes Err_unable_to_connect_to_server, and other failures get a code of their own.
 */
namespace SoftwareUpgrade.BusinessObject.Versionning
{
    using System;
    using System.IO;
    using System.Net;
    using ValneTia;
    using log4net;
    using SoftwareUpgrade.BusinessObject.Logging;
    using ValneTia.Networking;
    using SoftwareUpgrade.BusinessObject.Upgrade;
    using SoftwareUpgrade.GraphicalObject.FrmDlg;

    internal class BoVersionningFilesDownloader : IDisposable
    {
        /// <summary>
        /// Source descriptor used by every call; it is set only by the constructor, so one instance
        /// always talks to the same site or folder.
        /// </summary>
        private IVersionningDataWebSite _webSite;
        private ITBservice ITBSvc = new ITBservice();

        public BoVersionningFilesDownloader(IVersionningDataWebSite webSite)
        {
            _webSite = webSite;
        }

        /// <summary>
        /// Returns the dialog's completion flag, so false can come back with no exception when the
        /// transfer did not finish.
        /// </summary>
        public bool DownloadFile(SignedFile webFile, string localSavePath, bool showProgressBar)
        {
            bool res = false;
            using (FrmProgressDownload progressDlg = new FrmProgressDownload())
            {
                try
                {
                    progressDlg.DownloadFile(_webSite, webFile, localSavePath, showProgressBar);
                    
                    res = progressDlg.IsDownloadCompleted;
                    // The dialog keeps the failure instead of throwing it, so it is rethrown here
                    // to be logged and wrapped like any other error.
                    if (progressDlg.ExceptionRaised != null)
                    {
                        throw progressDlg.ExceptionRaised;
                    }
                }
                catch (Exception exc)
                {
                    // The log names the URL for a web site and the replication folder path
                    // otherwise.
                    SupgdLogger.FileLogger.Error(string.Format("Unable to download file: {0} from server: {1}.\r\nException raised: {2}", webFile.Name, _webSite.IsAWebSite ? _webSite.Url : _webSite.ReplicationFolderPath, ITBservice.GetExceptionFullMessage(exc)));
                    // Every failure, including one captured by the dialog, reaches the caller as
                    // Err_unable_to_download_file with the original as inner exception.
                    throw new BoVersionningException(UpdateStatusCode.Err_unable_to_download_file, exc);
                }
            }
            return res;
        }

        /// <summary>
        /// Returns the whole file as text, or the empty string when the server answers 404.
        /// </summary>
        public string DownloadFileAsString(SignedFile webFile)
        {
            string res = string.Empty;
            try
            {
                if (_webSite.IsAWebSite)
                {
                    using (HttpDownloader downloader = new HttpDownloader(_webSite.Url, _webSite.Login, _webSite.Password, false, Constants.InteractiveDownloadTimout))
                    {
                        res = downloader.DownloadFileString(webFile);
                    }
                }
                else
                {
                    // For a replication folder the file is read in place, so a missing file raises
                    // a non-web exception and is reported as a text download failure rather than
                    // absorbed.
                    res = File.ReadAllText(_webSite.GetServerFileFullPath(webFile.Name));
                }
            }
            catch (Exception exc)
            {
                if (exc is WebException)
                {
                    WebException webExc = exc as WebException;
                    // Only a protocol error whose response is NotFound is let through; a timeout
                    // or refused connection has no such response and is reported as a connection
                    // failure.
                    if (webExc.Status != WebExceptionStatus.ProtocolError || webExc.Response == null || ((HttpWebResponse)webExc.Response).StatusCode != HttpStatusCode.NotFound)
                    {
                        SupgdLogger.FileLogger.Warn(string.Format("Unable to connect to url={0}.\r\nException raised: {1}", _webSite.Url, ITBservice.GetExceptionFullMessage(exc)));
                        throw new BoVersionningException(UpdateStatusCode.Err_unable_to_connect_to_server, exc);
                    }
                }
                else
                {
                    SupgdLogger.FileLogger.Error(string.Format("Unable to download text file: {0}.\r\nException raised: {1}", webFile.Name, ITBservice.GetExceptionFullMessage(exc)));
                    throw new BoVersionningException(UpdateStatusCode.Err_unable_to_download_text_file, exc);
                }
            }
            return res;
        }

        /// <summary>
        /// The caller owns the returned stream. For a web site the file is saved into a new
        /// randomly named folder under the system temp path and opened from there; for a
        /// replication folder the server file is opened in place and fullTempPathFile stays empty.
        /// </summary>
        public Stream DownloadReleaseNotesFile(SignedFile webFile, out string fullTempPathFile)
        {
            Stream res = null;
            fullTempPathFile = string.Empty;
            try
            {
                if (_webSite.IsAWebSite)
                {
                    using (HttpDownloader downloader = new HttpDownloader(_webSite.Url, _webSite.Login, _webSite.Password, false, Constants.InteractiveDownloadTimout))
                    {
                        string dirTempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + "_DownloadReleaseNotesFile");
                        if (!Directory.Exists(dirTempPath)) { Directory.CreateDirectory(dirTempPath); }
                        // Set before the download, so the out value holds a path even when
                        // DownloadFile returns false and the method returns null.
                        fullTempPathFile = Path.Combine(dirTempPath, webFile.Name);
                        if (downloader.DownloadFile(webFile, dirTempPath))
                        {
                            res = File.OpenRead(fullTempPathFile);
                        }
                    }
                }
                else
                {
                    res = File.OpenRead(_webSite.GetServerFileFullPath(webFile.Name));
                }
            }
            catch (Exception exc)
            {
                if (exc is WebException)
                {
                    WebException webExc = exc as WebException;
                    // Same 404 rule as DownloadFileAsString: a missing release notes file yields a
                    // null stream instead of an error.
                    if (webExc.Status != WebExceptionStatus.ProtocolError || webExc.Response == null || ((HttpWebResponse)webExc.Response).StatusCode != HttpStatusCode.NotFound)
                    {
                        SupgdLogger.FileLogger.Warn(string.Format("Unable to connect to url={0}.\r\nException raised: {1}", _webSite.Url, ITBservice.GetExceptionFullMessage(exc)));
                        throw new BoVersionningException(UpdateStatusCode.Err_unable_to_connect_to_server, exc);
                    }
                }
                else
                {
                    SupgdLogger.FileLogger.Error(string.Format("Unable to download ReleaseNotes file: {0}.\r\nException raised: {1}", webFile.Name, ITBservice.GetExceptionFullMessage(exc)));
                    throw new BoVersionningException(UpdateStatusCode.Err_unable_to_download_text_file, exc);
                }
            }
            return res;
        }

        public long GetFileSize(string fileAddress)
        {
            long res = -1;
            // Built outside the try, so a failure while building the path escapes without being
            // logged or wrapped in BoVersionningException.
            string fullPath = _webSite.GetServerFileFullPath(fileAddress);
            try
            {
                if (_webSite.IsAWebSite)
                {
                    using (HttpDownloader downloader = new HttpDownloader(_webSite.Url, _webSite.Login, _webSite.Password, false, Constants.InteractiveDownloadTimout))
                    {
                        // The web branch asks the downloader for the size of the full server path
                        // built above, not the bare address.
                        res = downloader.FileSize(fullPath);
                    }
                }
                else
                {
                    res = new FileInfo(fullPath).Length;
                }
            }
            catch (Exception exc)
            {
                if (exc is WebException)
                {
                    WebException webExc = exc as WebException;
                    // A 404 leaves res at -1, so a missing file can be told apart from a
                    // zero-length one.
                    if (webExc.Status != WebExceptionStatus.ProtocolError || webExc.Response == null || ((HttpWebResponse)webExc.Response).StatusCode != HttpStatusCode.NotFound)
                    {
                        SupgdLogger.FileLogger.Warn(string.Format("Unable to connect to url={0}.\r\nException raised: {1}", _webSite.Url, ITBservice.GetExceptionFullMessage(exc)));
                        throw new BoVersionningException(UpdateStatusCode.Err_unable_to_connect_to_server, exc);
                    }
                }
                else
                {
                    SupgdLogger.FileLogger.Error(string.Format("Unable to get \"{0}\" size.\r\nException raised: {1}", fullPath, ITBservice.GetExceptionFullMessage(exc)));
                    throw new BoVersionningException(UpdateStatusCode.Err_unable_to_get_file_size_from_server, exc);
                }
            }
            return res;
        }

        #region IDisposable Membres

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Holds nothing to release; derived classes can override it to free their own resources
        /// when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion
    }
}

/*
 * Downloads files from a base URL over HTTP and checks each against its expected MD5 before
 * handing it on: as a file moved into a local folder, as a stream, as a string, or through a
 * background download that reports via callbacks. Each instance owns one ExtendedWebClient, whose
 * proxy, credentials, timeout and event handlers are set once in the constructor. InitProxy runs
 * first, optionally under the identity of a running explorer process, then InitWebClient copies
 * the proxy into the client. File downloads land in a random folder under the system temp path,
 * pass VerifyChecksumMD5, then replace any existing target and get access granted through
 * ITBservice. The asynchronous path keeps its target, checksum and callbacks in fields that the
 * completion handler reads, and a timer cancels the transfer after 100 seconds without progress.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using System.Diagnostics;
using ValneTia.Logging;

namespace ValneTia.Networking
{
    public class HttpDownloader : IDisposable
    {
        #region External functions calls

        /// <summary>
        /// Win32 token access rights combined for OpenProcessToken: 2 | 8 | 4 gives 0xE, enough to
        /// query, duplicate and impersonate the token. SECURITY_IMPERSONATION is level 2 of
        /// SECURITY_IMPERSONATION_LEVEL, passed to DuplicateToken.
        /// </summary>
        public const int TOKEN_DUPLICATE = 2;
        public const int TOKEN_QUERY = 0x00000008;
        public const int TOKEN_IMPERSONATE = 0x00000004;
        public const int SECURITY_IMPERSONATION = 2;

        /// <summary>
        /// Ends any impersonation on the calling thread, so the token lookup in SetImpersonation
        /// runs as the process identity; returns false on failure, with the Win32 error available
        /// because SetLastError is set.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public extern static bool RevertToSelf();

        /// <summary>
        /// Returns nonzero on success; SetImpersonation tests the int result against 0.
        /// </summary>
        [DllImport("advapi32", SetLastError = true), SuppressUnmanagedCodeSecurityAttribute]
        static extern int OpenProcessToken(
            IntPtr ProcessHandle, // handle to process
            int DesiredAccess, // desired access to process
            ref IntPtr TokenHandle // handle to open access token
            );

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public extern static bool DuplicateToken(IntPtr ExistingTokenHandle, int SECURITY_IMPERSONATION_LEVEL, ref IntPtr DuplicateTokenHandle);

        [DllImport("kernel32", SetLastError = true), SuppressUnmanagedCodeSecurityAttribute]
        static extern bool CloseHandle(IntPtr handle);

        #endregion

        #region Attributs

        /// <summary>
        /// Base URL to which every file name is appended after a slash, except in FileSize.
        /// </summary>
        private string serverUrl;
        private string user;
        private string password;

        private string proxyHost;
        private int port;
        private IWebProxy proxy;
        /// <summary>
        /// Set after the first certificate rejection, so the validation callback logs the problem
        /// once per instance rather than once per request.
        /// </summary>
        private bool certificatWarningDone;
        /// <summary>
        /// Null when the instance is built through a constructor without user and password;
        /// InitWebClient then sets no credentials and installs no certificate callback.
        /// </summary>
        private NetworkCredential credential;

        /// <summary>
        /// When true, InitProxy reads the system proxy while impersonating the token of an explorer
        /// process.
        /// </summary>
        bool impersonated;

        /// <summary>
        /// Context returned by WindowsIdentity.Impersonate in SetImpersonation; UndoImpersonation
        /// reverts through it, so it must be set before that call.
        /// </summary>
        private WindowsImpersonationContext m_impersonationContext;
        private ExtendedWebClient webClient;

        #region Asynchronous attributes

        /// <summary>
        /// State handed from DownloadFileAsync to webClient_DownloadFileCompleted; each new call
        /// overwrites it, so an instance can track only one asynchronous download at a time.
        /// </summary>
        private string asyncDownloadedTempPath;
        private string asyncDownloadTargetPath;
        private string asyncDownloadTargetFileChecksum;
        private Action<int> downloadProgressAction;
        private Action<AsyncCompletedEventArgs> downloadCompletedAction;

        /// <summary>
        /// Recreated by InitAsyncTimeoutTimer for every asynchronous download; its Elapsed handler
        /// cancels the transfer.
        /// </summary>
        private System.Timers.Timer asyncDownloadTimoutTimer;

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// True while the web client runs an asynchronous operation, such as one started by
        /// DownloadFileAsync.
        /// </summary>
        public bool IsBusy
        {
            get { return this.webClient.IsBusy; }
        }

        /// <summary>
        /// The proxy found by InitProxy, or null when none was returned or impersonation failed.
        /// </summary>
        public IWebProxy Proxy 
        {
            get { return this.proxy; }
        }

        #endregion

        /// <summary>
        /// Used only to call GrantAccess on each file moved into its target folder.
        /// </summary>
        ITBservice BELSAVELSvc = new ITBservice();

        #region Constructors

        /// <summary>
        /// Order matters: the credential must exist before InitWebClient tests it, and InitProxy
        /// must fill proxy before InitWebClient copies it into the client.
        /// </summary>
        public HttpDownloader(string serverUrl, string user, string password, bool impersonated)
        {
            this.SetConnexionParameters(serverUrl, user, password, impersonated);
            credential = new NetworkCredential(this.user, this.password);

            webClient = new ExtendedWebClient();
            this.InitProxy();
            this.InitWebClient();
        }

        /// <summary>
        /// Same as above but with a request timeout in seconds; for example 30 gives
        /// ExtendedWebClient a 30000 ms timeout per request.
        /// </summary>
        public HttpDownloader(string serverUrl, string user, string password, bool impersonated, int timeout)
        {
            this.SetConnexionParameters(serverUrl, user, password, impersonated);
            credential = new NetworkCredential(this.user, this.password);

            webClient = new ExtendedWebClient(timeout);
            this.InitProxy();
            this.InitWebClient();
        }

        /// <summary>
        /// Anonymous variant: user and password are passed from the still unset fields, so they
        /// stay null and credential is never created.
        /// </summary>
        public HttpDownloader(string serverUrl, bool impersonated)
        {
            this.SetConnexionParameters(serverUrl, user, password, impersonated);

            webClient = new ExtendedWebClient();
            this.InitProxy();
            this.InitWebClient();
        }

        /// <summary>
        /// Anonymous variant with a timeout in seconds; credential stays null, as in the
        /// constructor above.
        /// </summary>
        public HttpDownloader(string serverUrl, bool impersonated, int timeout)
        {
            this.SetConnexionParameters(serverUrl, user, password, impersonated);

            webClient = new ExtendedWebClient(timeout);
            this.InitProxy();
            this.InitWebClient();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Downloads the file into downloadFolderPath under its own name.
        /// If the file exists already, then it is overwritten.
        /// Returns true on success.
        /// </summary>
        /// <param name="file"></param>
        /// <param name="downloadFolderPath"></param>
        /// <returns></returns>
        public bool DownloadFile(SignedFile file, string downloadFolderPath)
        {
            // Delegates with file.Name as the local name, so the target becomes downloadFolderPath
            // combined with the remote name.
            return this.DownloadFile(file, downloadFolderPath, file.Name);
        }

        /// <summary>
        /// Downloads the file into downloadFolderPath as localFileName.
        /// If the file exists already, then it is overwritten.
        /// Returns true on success.
        /// </summary>
        /// <param name="file"></param>
        /// <param name="downloadFolderPath"></param>
        /// <param name="localFileName"></param>
        /// <returns></returns>
        public bool DownloadFile(SignedFile file, string downloadFolderPath, string localFileName)
        {
            // Stays false on every failure path; errors are logged and swallowed rather than
            // thrown, so the caller only sees the boolean.
            bool res = false;
            if (!String.IsNullOrEmpty(file.Name) && !String.IsNullOrEmpty(downloadFolderPath))
            {
                if (!Directory.Exists(downloadFolderPath))
                {
                    ITBsvcLogger.FileLogger.Error(String.Format("An error occured while downloading {0} : nDestination folder {1} does not exist.", 
                                                                file.Name, downloadFolderPath));
                    return res;
                }

                // The name is joined with a single slash, so a serverUrl that already ends in a
                // slash yields a double slash before the name.
                string urlFile = String.Format("{0}/{1}", this.serverUrl, file.Name);
                // Each call gets its own random folder under the temp path, so concurrent
                // downloads of the same name do not collide and a half-written file never appears
                // in the target folder.
                string downloadTempFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + "_DownloadFile");
                string downloadedTempPath = Path.Combine(downloadTempFolder, localFileName);
                string targetPath = Path.Combine(downloadFolderPath, localFileName);

                try
                {
                    if (!Directory.Exists(downloadTempFolder))
                    {
                        Directory.CreateDirectory(downloadTempFolder);
                    }

                    // Synchronous download, bounded per request by the ExtendedWebClient timeout.
                    webClient.DownloadFile(urlFile, downloadedTempPath);

                    if (File.Exists(downloadedTempPath))
                    {
                        // An empty expected checksum makes VerifyChecksumMD5 return true, so the
                        // file is then accepted without a hash check.
                        if (VerifyChecksumMD5(downloadedTempPath, Encryption.AsymetricKey.MD5.SourceType.File, file.ChecksumMD5))
                        {
                            // File.Move throws if the destination exists, so the old file is
                            // removed first; between the delete and the move the target is briefly
                            // absent.
                            if (File.Exists(targetPath))
                            {
                                File.Delete(targetPath);
                            }
                            File.Move(downloadedTempPath, targetPath);
                            this.BELSAVELSvc.GrantAccess(targetPath);
                            res = true;
                        }
                        else
                        {
                            ITBsvcLogger.FileLogger.Error(String.Format("An error occured while downloading {0} : Incorrect MD5 checksum", file.Name)); 
                            File.Delete(downloadedTempPath);
                        }
                    }
                    else
                    {
                        ITBsvcLogger.FileLogger.Error(String.Format("An unknown error occured while downloading {0} : Missing downloaded file", urlFile)); 
                    }
                }
                catch (Exception ex)
                {
                    ITBsvcLogger.FileLogger.Error(String.Format("An error occured while downloading {0} :\r\nException raised: {1}", file.Name, ITBservice.GetExceptionFullMessage(ex))); 
                }
                finally
                {
                    // Removes the temp folder in every case, including after a checksum failure or
                    // an exception; a failed cleanup is only logged as a warning, so it cannot
                    // change the result.
                    try
                    {
                        if (Directory.Exists(downloadTempFolder))
                        {
                            Directory.Delete(downloadTempFolder, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        ITBsvcLogger.FileLogger.Warn(String.Format("An error occured while deleting temporary dowload folder {0} :\r\nException raised: {1}", downloadTempFolder, ITBservice.GetExceptionFullMessage(ex)));
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Opens a stream on the remote file.
        /// Returns null if the MD5 checksum does not match;
        /// download errors are logged and rethrown.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public Stream DownloadFile(SignedFile file)
        {

            // Stays null when file.Name is empty, and the caller receives that null.
            Stream downloadedStream = null;

            if (!String.IsNullOrEmpty(file.Name))
            {
                string urlFile = String.Format("{0}/{1}", this.serverUrl, file.Name);
                try
                {
                    // When no checksum is expected, this network stream is returned as is, and the
                    // caller owns it and must close it.
                    downloadedStream = webClient.OpenRead(urlFile);
                    if (!String.IsNullOrEmpty(file.ChecksumMD5))
                    {
                        // The network stream is read once only: the content is checked in memory,
                        // and that copy is returned.
                        MemoryStream checkedStream = new MemoryStream();
                        // The network stream is disposed once copied; from here on the whole file
                        // is held in memory.
                        using (downloadedStream)
                        {
                            downloadedStream.CopyTo(checkedStream);
                        }
                        checkedStream.Position = 0;
                        downloadedStream = checkedStream;
                    }
                    // Hashing reads the stream to its end, which is why the position is reset
                    // below before returning.
                    if (!VerifyChecksumMD5(downloadedStream, Encryption.AsymetricKey.MD5.SourceType.Stream, file.ChecksumMD5))
                    {
                        downloadedStream.Close();
                        return null;
                    }
                    // Only the memory copy can seek; an unchecked network stream has not been
                    // read, so it needs no reset.
                    if (downloadedStream.CanSeek)
                    {
                        downloadedStream.Position = 0;
                    }
                }
                catch (Exception ex)
                {
                    ITBsvcLogger.FileLogger.Error(String.Format("An error occured while downloading {0} :\r\n{1}", file.Name, ITBservice.GetExceptionFullMessage(ex)));
                    // Unlike the file-based overloads, failures here are rethrown after logging.
                    throw;
                }
            }

            return downloadedStream;
        }

        /// <summary>
        /// Downloads the file into downloadFolderPath asynchronously.
        /// If the file exists already, then it is overwritten.
        /// </summary>
        /// <param name="file"></param>
        /// <param name="downloadFolderPath"></param>
        /// <param name="downloadProgressAction"></param>
        /// <param name="downloadCompletedAction"></param>
        public void DownloadFileAsync(SignedFile file, string downloadFolderPath, Action<int> downloadProgressAction, Action<AsyncCompletedEventArgs> downloadCompletedAction)
        {
            // Nothing is started and no callback runs when the name or folder is empty or the
            // folder is missing.
            if (!String.IsNullOrEmpty(file.Name) && !String.IsNullOrEmpty(downloadFolderPath))
            {
                if (!Directory.Exists(downloadFolderPath))
                {
                    ITBsvcLogger.FileLogger.Error(String.Format("An error occured while downloading {0} :\r\nDestination folder {1} does not exist.", file.Name, downloadFolderPath)); 
                    return;
                }

                // Attributes settings
                this.downloadProgressAction = downloadProgressAction;
                this.downloadCompletedAction = downloadCompletedAction;

                string urlFile = String.Format("{0}/{1}", this.serverUrl, file.Name);
                // The temp file keeps the remote name; the completion handler later deletes this
                // folder by taking the directory of asyncDownloadedTempPath.
                string downloadTempFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + "_DownloadFileAsync");
                string downloadedTempPath = Path.Combine(downloadTempFolder, file.Name);
                asyncDownloadedTempPath = downloadedTempPath;
                asyncDownloadTargetPath = Path.Combine(downloadFolderPath, file.Name);
                asyncDownloadTargetFileChecksum = file.ChecksumMD5;

                try
                {
                    if (!Directory.Exists(downloadTempFolder))
                    {
                        Directory.CreateDirectory(downloadTempFolder);
                    }

                    // Init timer countering async download,
                    // stopping at 100s elapse because download does not update progress value
                    InitAsyncTimeoutTimer();

                    // Start asynchronous download with callback method
                    webClient.DownloadFileAsync(new Uri(urlFile), downloadedTempPath);
                    // WebRequest.Timeout does not govern asynchronous requests, so this timer is
                    // the only limit on a stalled transfer.
                    asyncDownloadTimoutTimer.Start();
                }
                catch (Exception ex)
                {
                    ITBsvcLogger.FileLogger.Error(String.Format("An error occured while downloading {0} :\r\n{1}", file.Name, ITBservice.GetExceptionFullMessage(ex))); 
                    // An exception here, such as the web client refusing a second operation while
                    // busy, is rethrown, and the completion callback is not called.
                    throw;
                }
            }
        }

        public string DownloadFileString(SignedFile file)
        {
            // Returns empty for an empty name, an empty download or a checksum mismatch, so the
            // caller cannot tell these apart; network errors are rethrown.
            string resultat = string.Empty;

            if (!String.IsNullOrEmpty(file.Name))
            {
                string urlFile = String.Format("{0}/{1}", this.serverUrl, file.Name);
                try
                {
                    resultat = webClient.DownloadString(urlFile);
                    if (!String.IsNullOrEmpty(resultat))
                    {
                        if (!this.VerifyChecksumMD5(resultat, Encryption.AsymetricKey.MD5.SourceType.Text, file.ChecksumMD5))
                        {
                            resultat = string.Empty;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ITBsvcLogger.FileLogger.Error(String.Format("An error occured while downloading {0} :\r\n{1}", file.Name, ITBservice.GetExceptionFullMessage(ex))); 
                    throw;
                }
            }

            return resultat;
        }

        /// <summary>
        /// Get the total size, in bytes, of the file identified by fileName.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public long FileSize(string fileName)
        {
            // Returns 0 for an empty name or any failure. fileName is used as a full URL and is
            // not joined to serverUrl.
            long fileLength = 0;
            if (!String.IsNullOrEmpty(fileName))
            {
                HttpWebResponse response = null;

                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(fileName);

                    //add credentials support
                    request.Credentials = this.credential;

                    request.Proxy = this.proxy;

                    response = (HttpWebResponse)request.GetResponse();
                    // ContentLength is -1 when the server sends no Content-Length header, so that
                    // value can be returned too.
                    fileLength = response.ContentLength;
                }
                catch (Exception ex) 
                {
                    ITBsvcLogger.FileLogger.Error(String.Format("An error occured while computing {0} size file :\r\n{1}", fileName, ITBservice.GetExceptionFullMessage(ex))); 
                }
                finally 
                {
                    if (response != null)
                    {
                        response.Close();
                    }
                }
            }

            return fileLength;

        }

        /// <summary>
        /// GetResponse throws for non-success statuses and network errors, and nothing here catches
        /// it, so callers must handle those cases; only status 200 yields true, and a 204, for
        /// example, yields false.
        /// </summary>
        public bool IsResourceAccessible(string resourceName)
        {
            bool resourceAccessOK = false;
            string urlFile = String.Format("{0}/{1}", this.serverUrl, resourceName);

            // The request is built through ExtendedWebClient.GetWebRequest, so it gets the
            // client's timeout and KeepAlive off.
            var request = webClient.ExtendedWebRequest(new Uri(urlFile));

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                resourceAccessOK = response.StatusCode == HttpStatusCode.OK;
                response.Close();
            }

            return resourceAccessOK;
        }

        #endregion

        #region Private methods

        private bool VerifyChecksumMD5(object source, Encryption.AsymetricKey.MD5.SourceType srcType, string checksumMD5)
        {
            // Checks the pairing of source and type first: a string must come with Text or File, a
            // Stream with Stream; any other combination returns false.
            if (source == null)
            {
                ITBsvcLogger.FileLogger.Error("HttpDownloader.VerifyChecksumMD5(): Error: parameter source is NULL");
                return false;
            }

            if ((source is String) &&
                ((srcType == Encryption.AsymetricKey.MD5.SourceType.Text) || (srcType == Encryption.AsymetricKey.MD5.SourceType.File)))
            {
                string filePath = source as string;

                // For File the path must exist; for Text an empty string is rejected even when no
                // checksum is expected.
                if (String.IsNullOrEmpty(filePath) || ((srcType == Encryption.AsymetricKey.MD5.SourceType.File) && !File.Exists(filePath)))
                {
                    ITBsvcLogger.FileLogger.Error(String.Format("HttpDownloader.VerifyChecksumMD5(): Error: Bad parameter string source or Sourcetype"));
                    return false;
                }

                ITBsvcLogger.FileLogger.Info(String.Format("HttpDownloader.VerifyChecksumMD5({0}, {1})", filePath, (String.IsNullOrEmpty(checksumMD5) ? "NULL" : checksumMD5)));
            }
            else if ((source is Stream) && (srcType == Encryption.AsymetricKey.MD5.SourceType.Stream))
            {
                ITBsvcLogger.FileLogger.Info(String.Format("HttpDownloader.VerifyChecksumMD5(Stream source, {0})", (String.IsNullOrEmpty(checksumMD5) ? "NULL" : checksumMD5)));
            }
            else
            {
                ITBsvcLogger.FileLogger.Error(String.Format("HttpDownloader.VerifyChecksumMD5(): Error: Bad parameter source. Source is typeOf {0}", source.GetType().ToString()));
                return false;
            }

            // No expected checksum means no check: the source passes once its type is accepted.
            if (String.IsNullOrEmpty(checksumMD5))
            {
                return true;
            }

            string computedMD5;
            try
            {
                computedMD5 = Encryption.AsymetricKey.MD5.ComputeHash(source, srcType);
            }
            catch (Exception ex)
            {
                ITBsvcLogger.FileLogger.Error(String.Format("HttpDownloader.VerifyChecksumMD5(): Error: MD5 not computed :\r\n{0}", ITBservice.GetExceptionFullMessage(ex)));
                return false;
            }

            // The comparison ignores case by upper-casing both sides; for example a computed a1b2
            // matches an expected A1B2.
            if (!computedMD5.ToUpper().Equals(checksumMD5.ToUpper()))
            {
                ITBsvcLogger.FileLogger.Error(String.Format("HttpDownloader.VerifyChecksumMD5(): Error: Expected MD5 {0}, calculated MD5 {1}", checksumMD5.ToUpper(), computedMD5.ToUpper()));
                return false;
            }

            return true;
        }

        private void InitProxy()
        {
            // If impersonation fails, the method returns before reading the system proxy, leaving
            // proxy null and the client without a proxy.
            if (this.impersonated)
            {
                if (!this.SetImpersonation())
                    return;
            }

            //Try to find proxy
            this.proxy = WebRequest.GetSystemWebProxy();
            if (this.proxy != null)
            {
                // new Uri throws for a malformed serverUrl, which then fails the constructor. For
                // a bypassed URL, proxyHost and port keep their previous values.
                if (!this.proxy.IsBypassed(new Uri(this.serverUrl)))
                {
                    Uri proxyURI = this.proxy.GetProxy(new Uri(this.serverUrl));
                    this.proxyHost = proxyURI.Host;
                    this.port = proxyURI.Port;
                }
            }

            // Restores the service's own identity; this is reached only when SetImpersonation
            // succeeded, since a failure returned above.
            if (this.impersonated)
            {
                this.UndoImpersonation();
            }
        }

        /// <summary>
        /// A chain of steps, each logged and ending in false on failure: revert to the process
        /// identity, take a running explorer process, open its token, duplicate it, then
        /// impersonate the identity built from the opened token.
        /// </summary>
        private bool SetImpersonation()
        {
            bool ret = false;
            IntPtr admin_token = System.IntPtr.Zero;
            IntPtr dup_token = System.IntPtr.Zero;
            if (RevertToSelf())
            {
                // If several explorer processes run, the first one returned is used.
                Process[] myProcesses = Process.GetProcessesByName("explorer");
                if (myProcesses.Length > 0)
                {
                    if (OpenProcessToken(myProcesses[0].Handle, TOKEN_DUPLICATE | TOKEN_QUERY | TOKEN_IMPERSONATE, ref admin_token) != 0)
                    {

                        WindowsIdentity elevatedUserId = new WindowsIdentity(admin_token);

                        try
                        {
                            if (DuplicateToken(admin_token, SECURITY_IMPERSONATION, ref dup_token))
                            {
                                this.m_impersonationContext = elevatedUserId.Impersonate();
                                ret = true;

                            }
                            else
                                ITBsvcLogger.FileLogger.Error(String.Format("DuplicateToken() failed {0}, privilege not held", Marshal.GetLastWin32Error()));
                        }
                        finally
                        {
                            // Both handles are closed whether or not duplication succeeded.
                            CloseHandle(admin_token);
                            CloseHandle(dup_token);
                        }
                    }
                    else
                        ITBsvcLogger.FileLogger.Error(String.Format("OpenProcessToken() Failed {0}, privilege not held", Marshal.GetLastWin32Error()));
                }
                else
                    ITBsvcLogger.FileLogger.Error("Process.GetProcessesByName(\"explorer\") Failed: Process not currently running");
            }
            else
                ITBsvcLogger.FileLogger.Error(String.Format("RevertToSelf() Failed {0}, privilege not held", Marshal.GetLastWin32Error()));

            return ret;
        }

        private void UndoImpersonation()
        {
            // Throws NullReferenceException if SetImpersonation never succeeded; InitProxy calls
            // it only after success.
            this.m_impersonationContext.Undo();
        }

        private void InitWebClient()
        {
            webClient.Proxy = proxy;

            // Credentials and the certificate rule are applied only when a user and password were
            // given.
            if (credential != null)
            {
                webClient.Credentials = this.credential;


                // ServicePointManager is process-wide, so this callback applies to every HTTPS
                // request in the process, and the last instance created replaces earlier
                // callbacks; any certificate with a policy error is rejected.
                ServicePointManager.ServerCertificateValidationCallback = delegate(object sender2,
                   X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
                   {
                       if (sslPolicyErrors == SslPolicyErrors.None)
                       {
                           return true;
                       }
                       if (!this.certificatWarningDone)
                       {
                           ITBsvcLogger.FileLogger.Error(String.Format("Certificate problem when accessing \"{0}\"", this.serverUrl));
                           this.certificatWarningDone = true;
                       }
                       return false;
                   };
            }

            // Attached once per instance; these handlers drive the timeout timer and the
            // completion logic of DownloadFileAsync.
            webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged);
            webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(webClient_DownloadFileCompleted);
        }

        private void SetConnexionParameters(string serverUrl, string user, string password, bool impersonated)
        {
            this.serverUrl = serverUrl;
            this.user = user;
            this.password = password;
            this.impersonated = impersonated;
        }

        /// <summary>
        /// Disposes the previous timer before creating a new one, so an earlier download's timer
        /// cannot cancel this one.
        /// </summary>
        private void InitAsyncTimeoutTimer()
        {
            if (this.asyncDownloadTimoutTimer != null)
            {
                this.asyncDownloadTimoutTimer.Dispose();
            }
            // 100000 ms is 100 s; AutoReset defaults to true, so the timer keeps firing every 100
            // s until stopped.
            this.asyncDownloadTimoutTimer = new System.Timers.Timer(100000);
            this.asyncDownloadTimoutTimer.Elapsed += OnAsyncDownloadTimoutTimerElapsed;
        }

        #endregion

        #region Events handling

        /// <summary>
        /// Runs on each progress event. The timer is stopped and restarted around the callback, so
        /// it measures 100 s of silence rather than the total download time.
        /// </summary>
        void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Download Progress expired value is used to reinit timout timer count
            this.asyncDownloadTimoutTimer.Stop();

            // Progress value callback to send each progress update
            if (this.downloadProgressAction != null)
            {
                this.downloadProgressAction(e.ProgressPercentage);
            }

            // Restart timer coutings for this cycle
            this.asyncDownloadTimoutTimer.Start();
        }

        /// <summary>
        /// Always ends by removing the temp folder and calling the completion callback, also after
        /// a cancellation or a network error, whose arguments pass through unchanged.
        /// </summary>
        void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // The download is over: its timeout must not cancel a later one.
            this.asyncDownloadTimoutTimer.Stop();
            AsyncCompletedEventArgs result = e;

            // Only a clean completion is checked further; a checksum failure or a missing file
            // replaces the arguments with a new error marked Cancelled.
            if (result != null && 
                result.Cancelled == false && 
                result.Error == null)
            {
                if (File.Exists(this.asyncDownloadedTempPath))
                {
                    if (this.VerifyChecksumMD5(this.asyncDownloadedTempPath, Encryption.AsymetricKey.MD5.SourceType.File, this.asyncDownloadTargetFileChecksum))
                    {
                        if (File.Exists(this.asyncDownloadTargetPath))
                        {
                            File.Delete(this.asyncDownloadTargetPath);
                        }
                        // Exceptions from Delete, Move or GrantAccess are not caught here, so they
                        // leave the method before the cleanup and the callback below.
                        File.Move(this.asyncDownloadedTempPath, this.asyncDownloadTargetPath);
                        this.BELSAVELSvc.GrantAccess(this.asyncDownloadTargetPath);
                    }
                    else
                    {
                        ITBsvcLogger.FileLogger.Error(String.Format("An error occured while downloading {0} : Incorrect MD5 checksum", this.asyncDownloadedTempPath));
                        File.Delete(this.asyncDownloadedTempPath);
                        result = new AsyncCompletedEventArgs(new Exception(String.Format("An error occured while downloading {0} : Incorrect MD5 checksum", this.asyncDownloadedTempPath)), true, null);
                    }
                }
                else
                {
                    ITBsvcLogger.FileLogger.Error(String.Format("An unknown error occured while downloading {0} : Missing downloaded file", this.asyncDownloadedTempPath));
                    result = new AsyncCompletedEventArgs(new Exception(String.Format("An unknown error occured while downloading {0} : Missing downloaded file", this.asyncDownloadedTempPath)), true, null);
                }
            }

            // Cleanup temporary download folder
            string downloadTempFolder = Path.GetDirectoryName(this.asyncDownloadedTempPath);
            try
            {
                if (Directory.Exists(downloadTempFolder))
                {
                    Directory.Delete(downloadTempFolder, true);
                }
            }
            catch (Exception ex)
            {
                ITBsvcLogger.FileLogger.Warn(String.Format("Fail to remove temporary download folder {0} :\r\nException raised: {1}", downloadTempFolder, ITBservice.GetExceptionFullMessage(ex)));
            }

            // Completition callback
            if (this.downloadCompletedAction != null)
            {
                this.downloadCompletedAction(result);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread; CancelAsync makes WebClient raise DownloadFileCompleted
        /// with Cancelled set, which ends in the handler above.
        /// </summary>
        void OnAsyncDownloadTimoutTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Cancel asynchronous download process
            this.webClient.CancelAsync();
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            if (webClient != null)
            {
                webClient.Dispose();
            }
        }

        #endregion

    }

    /// <summary>
    /// WebClient whose every request gets a timeout given in seconds and, for HTTP, KeepAlive off,
    /// so each request opens a fresh connection.
    /// </summary>
    internal class ExtendedWebClient : WebClient
    {
        internal ExtendedWebClient(int timeout)
        {
            extendedTimeout = timeout;
        }

        /// <summary>
        /// Falls back to Constants.DownloadTimeoutSeconds.
        /// </summary>
        internal ExtendedWebClient()
        {
            extendedTimeout = Constants.DownloadTimeoutSeconds;
        }

        int extendedTimeout;

        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest request = base.GetWebRequest(uri);
            // Converts seconds to milliseconds, so a timeout of 60 becomes 60000; unchecked int
            // arithmetic wraps for values above 2147483 seconds.
            request.Timeout = extendedTimeout * 1000;
            if (request is HttpWebRequest)
                ((HttpWebRequest)request).KeepAlive = false;
            return request;
        }

        /// <summary>
        /// Exposes the protected GetWebRequest, so IsResourceAccessible can build a request with
        /// the same settings.
        /// </summary>
        internal WebRequest ExtendedWebRequest(Uri uri)
        {
            return this.GetWebRequest(uri);
        }
    }

}

/*
 * Manages reports stored as the immediate subfolders of one directory and sends data to a server
 * described by a clsConnection. ConnectedToInternet polls the Windows connection state, while
 * NbNotSentReports, ReportFolderNames and DeleteReport work on the report folders. Post sends form
 * data and Upload sends a file, each using the connection's proxy only when both its address and
 * port are set.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;
using TrackerData.Logging;

namespace TrackerData
{
    public class clsReportsMgr
    {
        /// <summary>
        /// WebClient whose requests use a caller-chosen timeout in seconds and, for HTTP requests,
        /// turn keep-alive off.
        /// </summary>
        internal class ExtendedWebClient : WebClient
        {
            int extendedTimeout;

            internal ExtendedWebClient(int timeout)
            {
                // Converts seconds to milliseconds, the unit WebRequest.Timeout expects: a timeout
                // of 30 becomes 30000.
                this.extendedTimeout = timeout * 1000;
            }

            protected override WebRequest GetWebRequest(Uri uri)
            {
                WebRequest lWebRequest = base.GetWebRequest(uri);
                lWebRequest.Timeout = this.extendedTimeout;
                if (lWebRequest is HttpWebRequest)
                {
                    ((HttpWebRequest)lWebRequest).KeepAlive = false;
                }
                return lWebRequest;
            }
        }

        #region Private Members
        /// <summary>
        /// Directory whose immediate subfolders are the reports; set once by the constructor.
        /// </summary>
        private String _reportPath;
        #endregion

        #region Win32 API Methods
        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int Description, int ReservedValue);
        #endregion

        #region Constructors
        public clsReportsMgr(String ReportPath)
        {
            _reportPath = ReportPath;
        }
        #endregion

        #region Public Methods =============================================================

        /// <summary>
        /// Tries up to five times and sleeps 2 seconds after each failure. Retry is tested as 0
        /// through 4 before it is incremented, so a machine that stays offline costs five calls and
        /// about 10 seconds before false is returned.
        /// </summary>
        public Boolean ConnectedToInternet()
        {
            bool bReturn = false;
            Int32 Desc;
            Int32 Retry = 0;
            while (!bReturn && (Retry++) < 5)
            {
                if (InternetGetConnectedState(out Desc, 0))
                    bReturn = true;
                else
                    Thread.Sleep(2000);
            }
            return bReturn;
        }

        public Int32 NbNotSentReports()
        {
            Int32 lReturn = 0;
            try
            {
                // Counts direct subfolders only. A missing or unreadable directory is logged and
                // returns 0, the same result as an empty one.
                lReturn = Directory.GetDirectories(_reportPath).GetLength(0);
            }
            catch (Exception x)
            {
                TdataLogger.FileLogger.Error(string.Format("Unable to get folders number in \"{0}\" because of the error \"{1}\".", _reportPath, x.Message));
            }
            return lReturn;
        }

        /// <summary>
        /// Returns the full paths of direct subfolders, or an empty list when the directory does
        /// not exist.
        /// </summary>
        public List<String> ReportFolderNames()
        {
            List<String> result = new List<string>();
            if (Directory.Exists(_reportPath))
            {
                foreach (String tmpFolderName in Directory.GetDirectories(_reportPath))
                    result.Add(tmpFolderName);
            }
            return result;
        }
        /// <summary>
        /// Deletes the folder and everything in it; any error is swallowed, so a failed delete
        /// leaves the folder in place without notice.
        /// </summary>
        public void DeleteReport(String ReportName)
        {
            try
            {
                Directory.Delete(ReportName, true);
            }
            catch { }
        }
        /// <summary>
        /// This tracker method posts a string buffer to the server url
        /// </summary>
        public Boolean Post(clsConnection Connection, String Buf, out String ServerResponse)
        {
            // Returns true only when GetResponse succeeds; ServerResponse then holds the response
            // body, and otherwise holds the exception message.
            bool bReturn = false;
            ServerResponse = null;

            // Creating request objet
            WebRequest pWebRequest = WebRequest.Create(Connection.Url);
            // if the infos are completes, defining webRequest object to the trackerProxy
            if (!string.IsNullOrWhiteSpace(Connection.ProxyAdress) && Connection.ProxyPort != 0)
                pWebRequest.Proxy = new WebProxy(Connection.ProxyAdress, Connection.ProxyPort);

            // defining value for the posted datas
            pWebRequest.ContentType = "application/x-www-form-urlencoded";
            pWebRequest.Method = "POST";

            // Adding datas into the webRequest Stream
            byte[] PostBuffer = Encoding.UTF8.GetBytes(Buf);
            // Uses the UTF-8 byte count, not the character count: nine ASCII letters plus one
            // accented letter make 11 bytes.
            pWebRequest.ContentLength = PostBuffer.Length;

            //Posting request 
            Stream pStream = pWebRequest.GetRequestStream();
            // Exceptions while opening or writing the request stream are not caught here and reach
            // the caller.
            pStream.Write(PostBuffer, 0, PostBuffer.Length);
            pStream.Close();

            // getting the response of the request
            WebResponse pWebResponse = null;
            try
            {
                pWebResponse = pWebRequest.GetResponse();
                bReturn = true;
            }
            catch (Exception exc)
            {
                ServerResponse = exc.Message;
                // An HTTP error status carries a response, closed below.
                pWebResponse = (exc as WebException)?.Response;
            }

            if (bReturn)
            {
                pStream = pWebResponse.GetResponseStream();
                StreamReader pReader = new StreamReader(pStream);
                ServerResponse = pReader.ReadToEnd();
                pReader.Close(); pReader = null;
            }
            // Closes whichever stream was assigned last, then the response, which after an HTTP
            // error is the one taken from the WebException.
            if (pStream != null)
            {
                pStream.Close();
            }
            if (pWebResponse != null)
            {
                pWebResponse.Close();
            }
            pStream = null;
            pWebResponse = null;

            return bReturn;
        }
        /// <summary>
        /// This method helps user to send a file on the download server, by using the WebClient class
        /// </summary>
        public Boolean Upload(clsConnection Connection, String FileName, Int32 uploadTimeout, out String ServerResponse)
        {
            // Defining the webClient object
            ExtendedWebClient pWebClient = new ExtendedWebClient(uploadTimeout);

            // if there is an information about the proxy, defining tje webClient object to the proxyServer
            if (!string.IsNullOrWhiteSpace(Connection.ProxyAdress) && Connection.ProxyPort != 0)
                pWebClient.Proxy = new WebProxy(Connection.ProxyAdress, Connection.ProxyPort);

            pWebClient.Headers.Add("Content-Type", "binary/octet-stream");

            // Posts the file to UrlUpload. On success it returns true and decodes the reply bytes
            // as UTF-8; on failure it returns false with the innermost exception's message. The
            // client is disposed on both paths.
            byte[] Buffer = null;
            try
            {
                Buffer = pWebClient.UploadFile(Connection.UrlUpload, "POST", FileName);
                ServerResponse = Encoding.UTF8.GetString(Buffer, 0, Buffer.Length);
                return true;
            }
            catch (Exception exc)
            {
                ServerResponse = exc.GetBaseException().Message;
            }
            finally
            {
                pWebClient.Dispose();
            }
            return false;
        }
        #endregion ===========================================================================
    }
}

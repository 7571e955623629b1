/*
 * Describes one server endpoint: a URL for posting reports, a URL for uploading files, and the
 * proxy host and port used to reach them. The two-argument constructor finds the proxy by
 * impersonating the first process named explorer, querying the system proxy for the report URL,
 * and then reverting. The four-argument constructor and Clone take the proxy values as given.
 */
using System;
using System.Runtime.InteropServices;
using System.Net;
using System.Diagnostics;
using System.Security;
using TrackerData.Logging;


namespace TrackerData
{
    public class clsConnection
    {
        /// <summary>
        /// Access rights requested on the explorer token, combined as 0x2 | 0x8 | 0x4 = 0xE:
        /// duplicate, query and impersonate.
        /// </summary>
        public const int TOKEN_DUPLICATE = 0x0002;
        public const int TOKEN_QUERY = 0x00000008;
        public const int TOKEN_IMPERSONATE = 0x00000004;
        /// <summary>
        /// Level passed to DuplicateToken; 2 is SecurityImpersonation in the Windows
        /// SECURITY_IMPERSONATION_LEVEL enumeration.
        /// </summary>
        public const int SECURITY_IMPERSONATION = 2;

        #region Public Members
        public String Url;
        public String UrlUpload;
        public String ProxyAdress;
        public Int32 ProxyPort;
        /// <summary>
        /// Set only when SetImpersonation succeeds; otherwise it stays null.
        /// </summary>
        private System.Security.Principal.WindowsImpersonationContext m_impersonationContext;
        #endregion

        #region Win32 API Methods
        [DllImport("advapi32", SetLastError = true), SuppressUnmanagedCodeSecurityAttribute]
        private static extern int OpenProcessToken(IntPtr ProcessHandle, int DesiredAccess, ref IntPtr TokenHandle);

        [DllImport("kernel32", SetLastError = true), SuppressUnmanagedCodeSecurityAttribute]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public extern static bool DuplicateToken(IntPtr ExistingTokenHandle, int SECURITY_IMPERSONATION_LEVEL, ref IntPtr DuplicateTokenHandle);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool RevertToSelf();
        #endregion

        #region Public Methods =============================================================

        /// <summary>
        /// Returning a string representing the class
        /// </summary>
        public override string ToString()
        {
            return string.Format("Url={0};UrlUpload={1};ProxyAdress={2};ProxyPort={3}", Url, UrlUpload, ProxyAdress, ProxyPort);
        }

        #endregion ===========================================================================

        #region Constructors
        public clsConnection(String Url, String UrlUpload)
        {
            this.Url = Url;
            this.UrlUpload = UrlUpload;
            // If impersonation or the lookup fails, ProxyAdress stays null and ProxyPort stays
            // zero, and Post and Upload treat that as no explicit proxy.
            String outProxyServer = string.Empty;
            Int32 outProxyPort = 0;
            // Impersonation is undone only when it succeeded, since undoImpersonation would fail
            // on a null context, and also when the proxy lookup throws.
            if (SetImpersonation())
            {
                try
                {
                    // Runs while impersonating, so the proxy lookup happens under the explorer
                    // process's identity.
                    if (GetProxyFromUserProcess(Url, out outProxyServer, out outProxyPort))
                    {
                        this.ProxyAdress = outProxyServer;
                        this.ProxyPort = outProxyPort;
                    }
                }
                finally
                {
                    undoImpersonation();
                }
            }
        }
        /// <summary>
        /// Does no impersonation or lookup, which lets Clone copy a connection without querying the
        /// system again.
        /// </summary>
        public clsConnection(String Url, String UrlUpload, String ProxyAdress, Int32 ProxyPort)
        {
            this.Url = Url;
            this.UrlUpload = UrlUpload;
            this.ProxyAdress = ProxyAdress;
            this.ProxyPort = ProxyPort;
        }

        #endregion

        #region Public Methods
        public clsConnection Clone()
        {
            return new clsConnection(Url, UrlUpload, ProxyAdress, ProxyPort);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns true whenever a system proxy object exists, even when the URL bypasses it; in
        /// that case host is empty and port is 0, so no explicit proxy is used later. A relative or
        /// malformed ServerURL makes the Uri constructor throw.
        /// </summary>
        private Boolean GetProxyFromUserProcess(string ServerURL, out string proxyHost, out int proxyPort)
        {
            Boolean CallResult = false;
            // retrieving user defined proxy
            proxyHost = string.Empty;
            proxyPort = 0;
            IWebProxy tmpWebProxy = WebRequest.GetSystemWebProxy();
            if (tmpWebProxy != null)
            {
                // if the proxy is required (some url are auto-bypassed by proxy system)
                if (!tmpWebProxy.IsBypassed(new Uri(ServerURL)))
                {
                    // retrieving the proxy adress and port
                    Uri proxyUri = tmpWebProxy.GetProxy(new Uri(ServerURL));
                    proxyHost = proxyUri.Host;
                    proxyPort = proxyUri.Port;
                }
                // ok, call succeed
                CallResult = true;
            }
            return CallResult;
        }

        /// <summary>
        /// Calls RevertToSelf, opens the token of whichever explorer process GetProcessesByName
        /// lists first, wraps it in a WindowsIdentity, and impersonates it once DuplicateToken
        /// succeeds. Returns true only when m_impersonationContext has been set; each failing step
        /// logs its Win32 error code.
        /// </summary>
        private Boolean SetImpersonation()
        {
            Boolean tmpRetval = false;
            IntPtr token = IntPtr.Zero;
            IntPtr admintoken = IntPtr.Zero;

            if (RevertToSelf())
            {
                Process[] explorerProc = Process.GetProcessesByName("explorer");
                if ((explorerProc.Length > 0) && OpenProcessToken(explorerProc[0].Handle, TOKEN_IMPERSONATE | TOKEN_QUERY | TOKEN_DUPLICATE, ref token) != 0)
                {
                    System.Security.Principal.WindowsIdentity tempWindowsIdentity = new System.Security.Principal.WindowsIdentity(token);
                    try
                    {
                        if (DuplicateToken(token, SECURITY_IMPERSONATION, ref admintoken))
                        {
                            m_impersonationContext = tempWindowsIdentity.Impersonate();
                            tmpRetval = true;
                        }
                        else
                        {
                            TdataLogger.FileLogger.Error(string.Format("DuplicateToken() failed {0}, privilege not held", Marshal.GetLastWin32Error()));
                        }
                    }
                    finally
                    {
                        CloseHandle(token);
                        CloseHandle(admintoken);
                    }
                }
                else
                {
                    TdataLogger.FileLogger.Error(string.Format("OpenProcessToken() Failed {0}, privilege not held", Marshal.GetLastWin32Error()));
                }
            }
            else
            {
                TdataLogger.FileLogger.Error(string.Format("RevertToSelf() Failed {0}, privilege not held", Marshal.GetLastWin32Error()));
            }
            return tmpRetval;
        }
        /// <summary>
        /// Valid only after SetImpersonation has returned true, which the constructor checks.
        /// </summary>
        private void undoImpersonation()
        {
            m_impersonationContext.Undo();
        }
        #endregion
    }
}

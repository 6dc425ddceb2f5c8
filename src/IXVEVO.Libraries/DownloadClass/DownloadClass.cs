using System;
using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Net.Cache;

using IXVEVO.Libraries.TextLog;
using IXVEVO.Libraries.Win32Api;

namespace IXVEVO.Libraries.Download
{
    /// <summary>
    /// Holds one set of connection settings and two collaborators (a log and an IP list) that every
    /// method uses. Each call builds a new request or WebClient from the current property values,
    /// so changing a property affects only later calls.
    /// </summary>
    public class DownloadClass
    {
        /// <summary>
        /// The constructor requires this log. Every method writes its entry and exit markers,
        /// status lines and caught exceptions here.
        /// </summary>
        private IXVEVO.Libraries.TextLog.LogClass m_logClass;
        /// <summary>
        /// Receives the current IP address from LogServerIPAddresses and then a success or caution
        /// count after each request, so the counts are credited to whichever address was resolved
        /// last.
        /// </summary>
        IpListClass m_ipListClass;
        /// <summary>
        /// Set to true by the catch blocks when an exception message contains both "FTP" and "HTTP"
        /// past its first character. Once set, the exists, size and directory methods send with
        /// Proxy null whatever ProxyOption says, and FtpFileExistsWithRetries reports the file as
        /// present. The class never clears it; only the public setter can reset it.
        /// </summary>
        bool m_bFtpWebRequestHttpProxyLimitationDetected;
        bool m_bKeepConnectionAlive;
        bool m_bUseCredentials;
        /// <summary>
        /// Fixes the attempt count of FtpFileExistsWithRetries at 3. The NumberOfRetries property
        /// does not change that loop; it only limits the DNS lookups in LogServerIPAddresses.
        /// </summary>
        const int constNumberOfRetries = 3;
        /// <summary>
        /// Starts at constNumberOfRetries (3). LogServerIPAddresses is the only reader, where it
        /// caps the number of failed DNS lookups.
        /// </summary>
        public int NumberOfRetries
        {
            get
            {
                return m_iNumberOfRetries;
            }
            set
            {
                m_iNumberOfRetries = value;
            }
        }
        public bool FtpWebRequestHttpProxyLimitationDetected
        {
            get
            {
                return m_bFtpWebRequestHttpProxyLimitationDetected;
            }
            set
            {
                m_bFtpWebRequestHttpProxyLimitationDetected = value;
            }
        }
        /// <summary>
        /// Chooses where each request gets its proxy. NoProxy assigns null, which makes System.Net
        /// connect directly. DefaultProxy uses WebRequest.DefaultWebProxy. CustomProxy builds one
        /// from ProxyServer, ProxyPort, ProxyUserName and ProxyUserPassword in GetWebProxy.
        /// </summary>
        public enum eProxyOption
        {
            NoProxy,
            DefaultProxy,
            CustomProxy
        }
        private int m_iNumberOfRetries = constNumberOfRetries;
        /// <summary>
        /// Requests use the system default proxy until a caller picks another option.
        /// </summary>
        private eProxyOption m_eProxyOption = eProxyOption.DefaultProxy;
        public eProxyOption ProxyOption
        {
            get
            {
                return m_eProxyOption;
            }
            set
            {
                m_eProxyOption = value;
            }
        }
        private string m_strProxyServer = "";
        public string ProxyServer
        {
            get
            {
                return m_strProxyServer;
            }
            set
            {
                m_strProxyServer = value;
            }
        }
        /// <summary>
        /// The port is kept as text. GetWebProxy converts it with Convert.ToInt32, so an empty or
        /// non-numeric value makes GetWebProxy log the error and return null, and the request then
        /// goes out with no proxy.
        /// </summary>
        private string m_strProxyPort = "";
        public string ProxyPort
        {
            get
            {
                return m_strProxyPort;
            }
            set
            {
                m_strProxyPort = value;
            }
        }
        private string m_strProxyUserName = "";
        public string ProxyUserName
        {
            get
            {
                return m_strProxyUserName;
            }
            set
            {
                m_strProxyUserName = value;
            }
        }
        /// <summary>
        /// Only GetWebProxy reads this password, and it logs only whether the password is set,
        /// never its value.
        /// </summary>
        private string m_strProxyUserPassword = "";
        public string ProxyUserPassword
        {
            get
            {
                return m_strProxyUserPassword;
            }
            set
            {
                m_strProxyUserPassword = value;
            }
        }
        /// <summary>
        /// Most public methods clear this on entry and fill it with the message of the last
        /// exception they catch. Nested calls overwrite it: FtpDownloadFileIfExists clears it, and
        /// FtpFileExistsWithRetries and FtpFileExists clear it again. FileIsInDirectoryList and
        /// GetDirectoryList never touch it.
        /// </summary>
        private string m_strExceptionMessage = "";
        public string ExceptionMessage
        {
            get
            {
                return m_strExceptionMessage;
            }
            set
            {
                m_strExceptionMessage = value;
            }
        }

        /// <summary>
        /// Copied to KeepAlive on every FtpWebRequest and HttpWebRequest. The WebClient paths
        /// (download, upload and the redirect probe) do not apply it.
        /// </summary>
        public bool KeepConnectionAlive
        {
            get
            {
                return m_bKeepConnectionAlive;
            }
            set
            {
                m_bKeepConnectionAlive = value;
            }
        }
        /// <summary>
        /// When true, Username and Password are attached as a NetworkCredential to each request and
        /// WebClient, the redirect probe in HttpFileExists excepted. When false, Credentials keeps
        /// the System.Net default.
        /// </summary>
        public bool UseCredentials
        {
            get
            {
                return m_bUseCredentials;
            }
            set
            {
                m_bUseCredentials = value;
            }
        }
        /// <summary>
        /// Only used when UseCredentials is true. It goes into a new NetworkCredential together
        /// with Password.
        /// </summary>
        private string m_strUsername = "";
        public string Username
        {
            get
            {
                return m_strUsername;
            }
            set
            {
                m_strUsername = value;
            }
        }
        private string m_strPassword = "";
        public string Password
        {
            get
            {
                return m_strPassword;
            }
            set
            {
                m_strPassword = value;
            }
        }
        /// <summary>
        /// Both collaborators are required. The log is checked first, so if both are null the
        /// missing log is reported. All other settings keep their field initialisers until the
        /// caller sets them.
        /// </summary>
        public DownloadClass(LogClass logClass, IpListClass ipListClass)
        {
            if (logClass != null)
            {
                m_logClass = logClass;
                if (ipListClass != null)
                {
                    m_ipListClass = ipListClass;
                }
                else
                {
                    throw new NullReferenceException();
                }
            }
            else
            {
                throw new NullReferenceException();
            }
        }
        /// <summary>
        /// Downloads only after the existence check returns true. That check may sleep 30 seconds
        /// after each failed attempt, so with three attempts this call can block for roughly 90
        /// seconds plus request time. When the proxy-limitation flag is set, the check returns true
        /// without a confirmed answer, so the download is attempted anyway and its own failure
        /// decides the result.
        /// </summary>
        public bool FtpDownloadFileIfExists(string strSourceFilename, string strTargetFilename)
        {
            string strMethodName = "FtpDownloadFileIfExists()";
            m_strExceptionMessage = "";
            bool bReturn = false;
            m_logClass.LogRoutineIn(strMethodName);
            try
            {
                // If the file is reported missing, the method returns false without trying the
                // download.
                if (FtpFileExistsWithRetries(strSourceFilename))
                {
                    bReturn = FtpDownloadFile(strSourceFilename, strTargetFilename);
                }
            }
            catch (Exception e)
            {
                m_logClass.LogException(String.Format("[{0:s}] - {1:s}", strMethodName, e.Message));
                m_strExceptionMessage = e.Message;
            }
            m_logClass.LogRoutineOut(strMethodName);
            return bReturn;
        }
        /// <summary>
        /// Repeats FtpFileExists until the file is found, the server has given an answer, or
        /// constNumberOfRetries attempts have been made. Example: the first attempt gets reply 550.
        /// FtpFileExists returns false with bWebRequestSuccess true, so a warning is logged, 30
        /// seconds pass, and the loop stops with false. A timeout instead leaves bWebRequestSuccess
        /// false, so up to three attempts are made.
        /// </summary>
        public bool FtpFileExistsWithRetries(string strFilename)
        {
            string strMethodName = "FtpFileExistsWithRetries()";
            m_strExceptionMessage = "";
            bool bExists = false;
            m_logClass.LogRoutineIn(strMethodName);
            try
            {
                bool bWebRequestSuccess = false;
                // A null or empty string is logged as invalid and no request is sent.
                if (!String.IsNullOrEmpty(strFilename))
                {
                    // Each pass resets bWebRequestSuccess through the ref call, so the condition
                    // always reflects the latest attempt.
                    for (int i = 0; (i < constNumberOfRetries) && (!bWebRequestSuccess && !bExists); i++)
                    {
                        if (FtpFileExists(strFilename, ref bWebRequestSuccess))
                        {
                            m_logClass.LogStatus(String.Format("SoftPaq [{0:s}] exists", strFilename));
                            bExists = true;
                        }
                        else if (m_bFtpWebRequestHttpProxyLimitationDetected)
                        {
                            bExists = true;
                        }
                        else
                        {
                            m_logClass.LogWarning(String.Format("SoftPaq [{0:s}] does not exist", strFilename));
                            // The wait also runs after the last attempt and after an answer of
                            // "not found"; the loop condition only stops further attempts.
                            SleepForSeconds(30);
                        }
                    }
                    
                }
                else
                {
                    m_logClass.LogError(String.Format("Invalid filename URL [{0:s}]", strFilename));
                }
            }
            catch (Exception e)
            {
                m_logClass.LogException(String.Format("[{0:s}] - {1:s}", strMethodName, e.Message));
                m_strExceptionMessage = e.Message;
            }
            m_logClass.LogRoutineOut(strMethodName);
            return bExists;
        }
        public bool FtpFileExists(string strFilename, ref bool bWebRequestSuccess)
        {
            string strMethodName = "FtpFileExists()";
            m_strExceptionMessage = "";
            FtpWebRequest ftpWebRequest = null;
            FtpWebResponse ftpWebResponse = null;
            bool bReturn = false;
            bWebRequestSuccess = false;
            m_logClass.LogRoutineIn(strMethodName);
            try
            {
                if (!String.IsNullOrEmpty(strFilename))
                {
                    // The lookup sets the IP list's current address before the request, so the
                    // success and caution counts below are credited to that address. An error in
                    // this call propagates to the outer catch below.
                    LogServerIPAddresses(strFilename);
                    if (strFilename.IndexOf("http://", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        bReturn = HttpFileExists(strFilename, ref bWebRequestSuccess);
                    }
                    else
                    {
                        Uri uriFile = new Uri(strFilename);
                        ftpWebRequest = (FtpWebRequest)WebRequest.Create(uriFile);
                        ftpWebRequest.KeepAlive = m_bKeepConnectionAlive;
                        if (m_bUseCredentials)
                        {
                            ftpWebRequest.Credentials = new NetworkCredential(m_strUsername, m_strPassword);
                        }
                        // The server's SIZE reply looks like "213 1048576"; it is parsed out of
                        // StatusDescription after the response arrives.
                        ftpWebRequest.Method = WebRequestMethods.Ftp.GetFileSize;
                        // After the limitation has been detected, the proxy is forced to null
                        // whatever ProxyOption says, so FTP goes out directly.
                        if (!m_bFtpWebRequestHttpProxyLimitationDetected)
                        {
                            switch (m_eProxyOption)
                            {
                                case eProxyOption.NoProxy:
                                    m_logClass.LogStatus(String.Format("Proxy is set to null"));
                                    ftpWebRequest.Proxy = null;
                                    break;
                                case eProxyOption.DefaultProxy:
                                    m_logClass.LogStatus(String.Format("Proxy is set to DefaultWebProxy"));
                                    ftpWebRequest.Proxy = WebRequest.DefaultWebProxy;
                                    break;
                                case eProxyOption.CustomProxy:
                                    ftpWebRequest.Proxy = GetWebProxy();
                                    break;
                            }
                        }
                        else
                        {
                            ftpWebRequest.Proxy = null;
                        }
                        // NoCacheNoStore makes each probe reach the server instead of being
                        // answered from a cache.
                        RequestCachePolicy rcp = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                        ftpWebRequest.CachePolicy = rcp;
                        // Passive mode: the client opens the data connection to the server.
                        ftpWebRequest.UsePassive = true;
                        try
                        {
                            ftpWebResponse = (FtpWebResponse)ftpWebRequest.GetResponse();
                            bWebRequestSuccess = true;
                        }
                        catch (WebException e)
                        {
                            FtpWebResponse response = (FtpWebResponse)e.Response;
                            m_logClass.LogException(String.Format("Status Code: {0:s}", response.StatusCode.ToString()));
                            if (ftpWebResponse != null)
                            {
                                m_logClass.LogException(String.Format("Status Description: {0:s}", ftpWebResponse.StatusDescription));
                            }
                            if (response.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
                            {
                                bWebRequestSuccess = true;
                            }
                        }
                        catch (Exception e)
                        {
                            if (e.Message.IndexOf("550") >= 0)
                            {
                                m_logClass.LogError(String.Format("[{0:s}] - {1:s}", strMethodName, e.Message));
                                m_logClass.LogError(String.Format("File [{0:s}] does not exist", strFilename));
                                bWebRequestSuccess = true;
                            }
                            else if ((e.Message.IndexOf("FTP") > 0) && (e.Message.IndexOf("HTTP") > 0))
                            {
                                m_logClass.LogException(String.Format("[{0:s}] - {1:s}", strMethodName, e.Message));
                                m_bFtpWebRequestHttpProxyLimitationDetected = true;
                                bWebRequestSuccess = true;
                            }
                            else
                            {
                                m_logClass.LogException(String.Format("[{0:s}] - {1:s}", strMethodName, e.Message));
                                m_ipListClass.IncIpAddressCautions();
                            }
                        }
                        // A response exists only when GetResponse returned normally. After any
                        // caught exception this block is skipped and bReturn stays false.
                        if (ftpWebResponse != null)
                        {

                            if (!String.IsNullOrEmpty(ftpWebResponse.StatusDescription))
                            {
                                string strStatusDescription = ftpWebResponse.StatusDescription;
                                // Splits at the first space: "213 1048576" gives code "213" and
                                // size "1048576" after Trim. A description with no space makes
                                // IndexOf return -1, Substring throws, and the outer catch logs it
                                // and counts a caution.
                                string strStatusCode = strStatusDescription.Substring(0, strStatusDescription.IndexOf(" ")).Trim();
                                string strFileSize = strStatusDescription.Substring(strStatusDescription.IndexOf(" ")).Trim();
                                m_logClass.LogStatus(String.Format("Status Description returned by server: {0:s}", strStatusDescription));
                                if (strStatusCode == "213")
                                {
                                    if (!String.IsNullOrEmpty(strFileSize))
                                    {
                                        try
                                        {
                                            // Convert.ToInt32 throws OverflowException for sizes
                                            // above int.MaxValue (about 2 GB). The local catch
                                            // logs it, so the file is reported as absent and no
                                            // success is counted. FtpGetFileSize parses as Int64
                                            // instead.
                                            int iFilesize = Convert.ToInt32(strFileSize);
                                            // The success is counted only once the size has
                                            // parsed, so a malformed 213 reply earns no credit.
                                            m_ipListClass.IncIpAddressSuccesses();
                                            // A zero-byte file returns false while
                                            // bWebRequestSuccess stays true, so the retry loop
                                            // stops and the file is treated as missing.
                                            if (iFilesize > 0)
                                            {
                                                m_logClass.LogStatus(String.Format("SoftPaq [{0:s}] exists and has a size of {1:d}", uriFile.ToString(), iFilesize));
                                                bReturn = true;
                                            }
                                            else
                                            {
                                                m_logClass.LogWarning(String.Format("SoftPaq [{0:s}] exists but has a size of {1:d}", uriFile.ToString(), iFilesize));
                                            }

                                        }
                                        catch (Exception e)
                                        {
                                            m_logClass.LogException(String.Format("[{0:s}] - {1:s}", strMethodName, e.Message));
                                        }
                                    }
                                }
                                else
                                {
                                    m_logClass.LogWarning(String.Format("FTP code returned for SoftPaq [{0:s}]: {1:s}", uriFile.ToString(), strStatusCode));
                                }
                            }
                            // Close has its own try, so a failure there adds a caution but does
                            // not change bReturn.
                            try
                            {
                                ftpWebResponse.Close();
                            }
                            catch (Exception e)
                            {
                                m_ipListClass.IncIpAddressCautions();
                                m_logClass.LogException(String.Format("[{0:s}] - System.Net.WebResponse.Close() exception - {1:s}", strMethodName, e.Message));
                            }
                        }
                    }
                   
                }
                else
                {
                    m_logClass.LogError("Invalid filename");
                }
            }
            catch (Exception e)
            {
                m_ipListClass.IncIpAddressCautions();
                m_logClass.LogException(String.Format("[{0:s}] - {1:s}", strMethodName, e.Message));
                m_strExceptionMessage = e.Message;
            }
            m_logClass.LogRoutineOut(strMethodName);
            return bReturn;
        }
        /// <summary>
        /// Sends an HTTP HEAD request with redirects turned off. A 200 returns true. A 404 or 410
        /// arrives as a WebException, sets bWebRequestSuccess and returns false. Any other status
        /// that GetResponse returns normally, such as 301 or 302, is checked again by opening the
        /// URL with a WebClient, and the result depends on whether that open succeeds.
        /// </summary>
        public bool HttpFileExists(string strFilename, ref bool bWebRequestSuccess)
        {
            string strMethodName = "HttpFileExists()";
            m_strExceptionMessage = "";
            HttpWebRequest httpWebRequest = null;
            HttpWebResponse httpWebResponse = null;
            bool bReturn = false;
            bWebRequestSuccess = false;
            m_logClass.LogRoutineIn(strMethodName);
            try
            {
                if (!String.IsNullOrEmpty(strFilename))
                {
                    LogServerIPAddresses(strFilename);
                    if (strFilename.IndexOf("http://", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        Uri uriFile = new Uri(strFilename);
                        httpWebRequest = (HttpWebRequest)WebRequest.Create(uriFile);
                        httpWebRequest.KeepAlive = m_bKeepConnectionAlive;
                        if (m_bUseCredentials)
                        {
                            httpWebRequest.Credentials = new NetworkCredential(m_strUsername, m_strPassword);
                        }
                        // HEAD asks for headers only, so the file body is not transferred by this
                        // probe.
                        httpWebRequest.Method = WebRequestMethods.Http.Head;
                        if (!m_bFtpWebRequestHttpProxyLimitationDetected)
                        {
                            switch (m_eProxyOption)
                            {
                                case eProxyOption.NoProxy:
                                    m_logClass.LogStatus(String.Format("Proxy is set to null"));
                                    httpWebRequest.Proxy = null;
                                    break;
                                case eProxyOption.DefaultProxy:
                                    m_logClass.LogStatus(String.Format("Proxy is set to DefaultWebProxy"));
                                    httpWebRequest.Proxy = WebRequest.DefaultWebProxy;
                                    break;
                                case eProxyOption.CustomProxy:
                                    httpWebRequest.Proxy = GetWebProxy();
                                    break;
                            }
                        }
                        else
                        {
                            httpWebRequest.Proxy = null;
                        }
                        RequestCachePolicy rcp = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                        httpWebRequest.CachePolicy = rcp;
                        // With redirects off, a 301 or 302 comes back as the response itself and
                        // reaches the default branch below instead of being followed here.
                        httpWebRequest.AllowAutoRedirect = false;
                        try
                        {
                            httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                            bWebRequestSuccess = true;
                        }
                        catch (WebException e)
                        {
                            HttpWebResponse response = (HttpWebResponse)e.Response;
                            m_logClass.LogException(String.Format("Status Code: {0:s}", response.StatusCode.ToString()));
                            if (httpWebResponse != null)
                            {
                                m_logClass.LogException(String.Format("Status Description: {0:s}", httpWebResponse.StatusDescription));
                            }
                            if ((response.StatusCode == HttpStatusCode.NotFound)
                               || (response.StatusCode == HttpStatusCode.Gone))
                            {
                                bWebRequestSuccess = true;
                            }
                        }
                        catch (Exception e)
                        {
                            if (e.Message.IndexOf("550") >= 0)
                            {
                                m_logClass.LogError(String.Format("[{0:s}] - {1:s}", strMethodName, e.Message));
                                m_logClass.LogError(String.Format("File [{0:s}] does not exist", strFilename));
                                bWebRequestSuccess = true;
                            }
                            else if ((e.Message.IndexOf("FTP") > 0) && (e.Message.IndexOf("HTTP") > 0))
                            {
                                m_logClass.LogException(String.Format("[{0:s}] - {1:s}", strMethodName, e.Message));
                                m_bFtpWebRequestHttpProxyLimitationDetected = true;
                                bWebRequestSuccess = true;
                            }
                            else
                            {
                                m_logClass.LogException(String.Format("[{0:s}] - {1:s}", strMethodName, e.Message));
                                m_ipListClass.IncIpAddressCautions();
                            }
                        }
                        if (httpWebResponse != null)
                        {
                            if (!String.IsNullOrEmpty(httpWebResponse.StatusDescription))
                            {
                                string strStatusDescription = httpWebResponse.StatusDescription;
                                HttpStatusCode httpStatusCode = httpWebResponse.StatusCode;

                                // Credited as soon as any response with a description arrives,
                                // before its status is examined.
                                m_ipListClass.IncIpAddressSuccesses();
                                switch (httpStatusCode)
                                {
                                    // A 200 to the HEAD request is taken as proof that the file
                                    // exists.
                                    case HttpStatusCode.OK:
                                        m_logClass.LogStatus(String.Format("SoftPaq [{0:s}] exist. [Return Status: {1:s}]", uriFile.ToString(), strStatusDescription));
                                        bReturn = true;
                                        break;
                                    // Covers every status that is not handled by name, redirects
                                    // included.
                                    case HttpStatusCode.MovedPermanently:
                                    default:
                                        m_logClass.LogStatus(String.Format("SoftPaq [{0:s}] may exist. [Return code: {1:s}]", uriFile.ToString(), strStatusDescription));
                                        // If status is 301 or 302, we have a redirection, which sometimes means that the file exists
                                        // In this case, we need to try opening the file to verify if it exits.
                                        try
                                        {
                                            // Here WebClient follows redirects, so opening the URL
                                            // shows whether the redirect target can be read. This
                                            // probe applies ProxyOption directly, ignores the
                                            // limitation flag, and attaches no Username or
                                            // Password.
                                            using (WebClient webClient = new WebClient())
                                            {
                                                switch (m_eProxyOption)
                                                {
                                                    case eProxyOption.NoProxy:
                                                        m_logClass.LogStatus(String.Format("Proxy is set to null"));
                                                        webClient.Proxy = null;
                                                        break;
                                                    case eProxyOption.DefaultProxy:
                                                        m_logClass.LogStatus(String.Format("Proxy is set to DefaultWebProxy"));
                                                        webClient.Proxy = WebRequest.DefaultWebProxy;
                                                        break;
                                                    case eProxyOption.CustomProxy:
                                                        webClient.Proxy = GetWebProxy();
                                                        break;
                                                }
                                                webClient.OpenRead(uriFile);
                                                // Reached only if OpenRead returned without
                                                // throwing.
                                                bReturn = true;
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            m_logClass.LogException(String.Format("[{0:s}] - System.Net.WebResponse.Close() exception - {1:s}", strMethodName, e.Message));
                                            bReturn = false;
                                        }
                                        break;
                                    case HttpStatusCode.Gone:
                                        m_logClass.LogWarning(String.Format("SoftPaq [{0:s}] does not exists. [Return Status: {1:s}]", uriFile.ToString(), strStatusDescription));
                                        break;
                                }
                            }
                            // Close has its own try, so a close failure adds a caution without
                            // changing the result.
                            try
                            {
                                httpWebResponse.Close();
                            }
                            catch (Exception e)
                            {
                                m_ipListClass.IncIpAddressCautions();
                                m_logClass.LogException(String.Format("[{0:s}] - System.Net.WebResponse.Close() exception - {1:s}", strMethodName, e.Message));
                            }
                        }
                    }
                }
                else
                {
                    m_logClass.LogError("Invalid filename");
                }
            }
            catch (Exception e)
            {
                m_ipListClass.IncIpAddressCautions();
                m_logClass.LogException(String.Format("[{0:s}] - {1:s}", strMethodName, e.Message));
                m_strExceptionMessage = e.Message;
            }
            m_logClass.LogRoutineOut(strMethodName);
            return bReturn;
        }
        public bool FtpGetFileSize(string strFilename, ref bool bWebRequestSuccess, out long iFileSize)
        {
            string strMethodName = "FtpGetFileSize()";
            iFileSize = -1;
            m_strExceptionMessage = "";
            FtpWebRequest ftpWebRequest = null;
            FtpWebResponse ftpWebResponse = null;
            bool bReturn = false;
            bWebRequestSuccess = false;
            m_logClass.LogRoutineIn(strMethodName);
            try
            {
                if (!String.IsNullOrEmpty(strFilename))
                {
                    LogServerIPAddresses(strFilename);
                    // No request is sent on this path: it returns true and bWebRequestSuccess
                    // true, with iFileSize still -1.
                    if (strFilename.IndexOf("http://", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        bWebRequestSuccess = true;
                        bReturn = true;
                    }
                    else
                    {
                        Uri uriFile = new Uri(strFilename);
                        ftpWebRequest = (FtpWebRequest)WebRequest.Create(uriFile);
                        ftpWebRequest.KeepAlive = m_bKeepConnectionAlive;
                        if (m_bUseCredentials)
                        {
                            ftpWebRequest.Credentials = new NetworkCredential(m_strUsername, m_strPassword);
                        }
                        ftpWebRequest.Method = WebRequestMethods.Ftp.GetFileSize;
                        if (!m_bFtpWebRequestHttpProxyLimitationDetected)
                        {
                            switch (m_eProxyOption)
                            {
                                case eProxyOption.NoProxy:
                                    m_logClass.LogStatus(String.Format("Proxy is set to null"));
                                    ftpWebRequest.Proxy = null;
                                    break;
                                case eProxyOption.DefaultProxy:
                                    m_logClass.LogStatus(String.Format("Proxy is set to DefaultWebProxy"));
                                    ftpWebRequest.Proxy = WebRequest.DefaultWebProxy;
                                    break;
                                case eProxyOption.CustomProxy:
                                    ftpWebRequest.Proxy = GetWebProxy();
                                    break;
                            }
                        }
                        else
                        {
                            ftpWebRequest.Proxy = null;
                        }
                        RequestCachePolicy rcp = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                        ftpWebRequest.CachePolicy = rcp;
                        ftpWebRequest.UsePassive = true;
                        try
                        {
                            // Parsing and Close sit inside this try, so a reply without a space
                            // makes Substring throw. That error falls to the general catch below,
                            // where the message-text checks decide between a caution and the other
                            // cases.
                            ftpWebResponse = (FtpWebResponse)ftpWebRequest.GetResponse();
                            bWebRequestSuccess = true;
                            if (!String.IsNullOrEmpty(ftpWebResponse.StatusDescription))
                            {
                                string strStatusDescription = ftpWebResponse.StatusDescription;
                                string strStatusCode = strStatusDescription.Substring(0, strStatusDescription.IndexOf(" ")).Trim();
                                string strFileSize = strStatusDescription.Substring(strStatusDescription.IndexOf(" ")).Trim();
                                m_logClass.LogStatus(String.Format("Status Description returned by server: {0:s}", strStatusDescription));
                                if (strStatusCode == "213")
                                {
                                    if (!String.IsNullOrEmpty(strFileSize))
                                    {
                                        try
                                        {
                                            // Int64 parsing accepts sizes beyond 2 GB. A
                                            // non-numeric size is logged and the method returns
                                            // false with iFileSize still -1.
                                            iFileSize = Convert.ToInt64(strFileSize);
                                            bReturn = true;
                                        }
                                        catch (Exception e)
                                        {
                                            m_logClass.LogException(String.Format("[{0:s}] - {1:s}", strMethodName, e.Message));
                                        }
                                    }
                                }
                                else
                                {
                                    m_logClass.LogWarning(String.Format("FTP code returned for SoftPaq [{0:s}]: {1:s}", uriFile.ToString(), strStatusCode));
                                }
                            }
                            try
                            {
                                ftpWebResponse.Close();
                            }
                            catch (Exception e)
                            {
                                m_ipListClass.IncIpAddressCautions();
                                m_logClass.LogException(String.Format("[{0:s}] - System.Net.WebResponse.Close() exception - {1:s}", strMethodName, e.Message));
                            }
                        }
                        catch (WebException e)
                        {
                            FtpWebResponse response = (FtpWebResponse)e.Response;
                            m_logClass.LogException(String.Format("Status Code: {0:s}", response.StatusCode.ToString()));
                            if (ftpWebResponse != null)
                            {
                                m_logClass.LogException(String.Format("Status Description: {0:s}", ftpWebResponse.StatusDescription));
                            }
                            if (response.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
                            {
                                bWebRequestSuccess = true;
                            }
                        }
                        catch (Exception e)
                        {
                            if (e.Message.IndexOf("550") >= 0)
                            {
                                m_logClass.LogError(String.Format("[{0:s}] - {1:s}", strMethodName, e.Message));
                                m_logClass.LogError(String.Format("File [{0:s}] does not exist", strFilename));
                                bWebRequestSuccess = true;
                            }
                            else if ((e.Message.IndexOf("FTP") > 0) && (e.Message.IndexOf("HTTP") > 0))
                            {
                                m_logClass.LogException(String.Format("[{0:s}] - {1:s}", strMethodName, e.Message));
                                m_bFtpWebRequestHttpProxyLimitationDetected = true;
                                bWebRequestSuccess = true;
                            }
                            else
                            {
                                m_logClass.LogException(String.Format("[{0:s}] - {1:s}", strMethodName, e.Message));
                                m_ipListClass.IncIpAddressCautions();
                            }
                        }
                    }
                    
                }
                else
                {
                    m_logClass.LogError("Invalid filename");
                }
            }
            catch (Exception e)
            {
                m_ipListClass.IncIpAddressCautions();
                m_logClass.LogException(String.Format("[{0:s}] - {1:s}", strMethodName, e.Message));
                m_strExceptionMessage = e.Message;
            }
            m_logClass.LogRoutineOut(strMethodName);
            return bReturn;
        }
        /// <summary>
        /// Fetches the source URI into a local file with WebClient, for whatever scheme WebClient
        /// supports. It applies ProxyOption directly, ignoring the limitation flag, and does not
        /// use KeepConnectionAlive. It returns true only when DownloadFile returns and the target
        /// file then exists.
        /// </summary>
        public bool FtpDownloadFile(string strSourceFilename, string strTargetFilename)
        {
            string strMethodName = "FtpDownloadFile()";
            bool bReturn = false;
            m_strExceptionMessage = "";
            m_logClass.LogRoutineIn(strMethodName);
            try
            {
                if (!String.IsNullOrEmpty(strSourceFilename))
                {
                    m_logClass.LogStatus(String.Format("Source: [{0:s}]", strSourceFilename));
                    if (!String.IsNullOrEmpty(strTargetFilename))
                    {
                        m_logClass.LogStatus(String.Format("Target: [{0:s}]", strTargetFilename));
                        Uri uriSourceFilename = new Uri(strSourceFilename);
                        WebClient webClient = new WebClient();
                        switch (m_eProxyOption)
                        {
                            case eProxyOption.NoProxy:
                                m_logClass.LogStatus(String.Format("Proxy is set to null"));
                                webClient.Proxy = null;
                                break;
                            case eProxyOption.DefaultProxy:
                                m_logClass.LogStatus(String.Format("Proxy is set to DefaultWebProxy"));
                                webClient.Proxy = WebRequest.DefaultWebProxy;
                                break;
                            case eProxyOption.CustomProxy:
                                m_logClass.LogStatus(String.Format("Proxy is set to Custom"));
                                webClient.Proxy = GetWebProxy();
                                break;
                        }
                        RequestCachePolicy rcp = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                        webClient.CachePolicy = rcp;
                        if (m_bUseCredentials)
                        {
                            webClient.Credentials = new NetworkCredential(m_strUsername, m_strPassword);
                        }
                        // The old target is removed first, so if the download throws, no earlier
                        // copy is left at that path.
                        if (File.Exists(strTargetFilename))
                        {
                            File.Delete(strTargetFilename);
                        }
                        // Blocks until the whole file is written. Any failure throws into the
                        // catch below, leaving bReturn false.
                        webClient.DownloadFile(uriSourceFilename, strTargetFilename);
                        if (File.Exists(strTargetFilename))
                        {
                            bReturn = true;
                        }
                    }
                    else
                    {
                        m_logClass.LogError(String.Format("Invalid target for source: [{0:s}]", strSourceFilename));
                    }
                }
                else
                {
                    m_logClass.LogError("Invalid source");
                }
            }
            catch (Exception e)
            {
                do
                {
                    m_logClass.LogException(String.Format("[{0:s}] - {1:s}", strMethodName, e.Message));
                    m_strExceptionMessage = e.Message;
                    e = e.InnerException;
                } while (e != null);
            }
            m_logClass.LogRoutineOut(strMethodName);
            return bReturn;
        }
        public bool FtpDirectoryExists(string strDirectory, ref bool bWebRequestSuccess)
        {
            string strMethodName = "FtpDirectoryExists()";
            m_strExceptionMessage = "";
            FtpWebRequest ftpWebRequest = null;
            FtpWebResponse ftpWebResponse = null;
            bool bReturn = false;
            bWebRequestSuccess = false;
            m_logClass.LogRoutineIn(strMethodName);
            try
            {
                if (!String.IsNullOrEmpty(strDirectory))
                {
                    LogServerIPAddresses(strDirectory);
                    if (strDirectory.IndexOf("http://", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        bWebRequestSuccess = true;
                    }
                    else
                    {
                        Uri uriFile = new Uri(strDirectory);
                        ftpWebRequest = (FtpWebRequest)WebRequest.Create(uriFile);
                        ftpWebRequest.KeepAlive = m_bKeepConnectionAlive;
                        if (m_bUseCredentials)
                        {
                            ftpWebRequest.Credentials = new NetworkCredential(m_strUsername, m_strPassword);
                        }
                        ftpWebRequest.Method = WebRequestMethods.Ftp.ListDirectory;
                        if (!m_bFtpWebRequestHttpProxyLimitationDetected)
                        {
                            switch (m_eProxyOption)
                            {
                                case eProxyOption.NoProxy:
                                    m_logClass.LogStatus(String.Format("Proxy is set to null"));
                                    ftpWebRequest.Proxy = null;
                                    break;
                                case eProxyOption.DefaultProxy:
                                    m_logClass.LogStatus(String.Format("Proxy is set to DefaultWebProxy"));
                                    ftpWebRequest.Proxy = WebRequest.DefaultWebProxy;
                                    break;
                                case eProxyOption.CustomProxy:
                                    ftpWebRequest.Proxy = GetWebProxy();
                                    break;
                            }
                        }
                        else
                        {
                            ftpWebRequest.Proxy = null;
                        }
                        RequestCachePolicy rcp = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                        ftpWebRequest.CachePolicy = rcp;
                        ftpWebRequest.UsePassive = true;
                        try
                        {
                            ftpWebResponse = (FtpWebResponse)ftpWebRequest.GetResponse();
                            m_logClass.LogStatus(String.Format("Status Code: {0:s}", ftpWebResponse.StatusCode.ToString()));
                            m_logClass.LogStatus(String.Format("Status Description: {0:s}", ftpWebResponse.StatusDescription));
                            // Any other reply code leaves both the result and bWebRequestSuccess
                            // false, so the caller sees it as a failed request.
                            if (ftpWebResponse.StatusCode == FtpStatusCode.OpeningData)
                            {
                                bReturn = true;
                                bWebRequestSuccess = true;
                            }
                            try
                            {
                                ftpWebResponse.Close();
                            }
                            catch (Exception e)
                            {
                                m_ipListClass.IncIpAddressCautions();
                                m_logClass.LogException(String.Format("[{0:s}] - System.Net.WebResponse.Close() exception - {1:s}", strMethodName, e.Message));
                            }
                        }
                        catch (WebException e)
                        {
                            FtpWebResponse response = (FtpWebResponse)e.Response;
                            m_logClass.LogException(String.Format("Status Code: {0:s}", response.StatusCode.ToString()));
                            if (ftpWebResponse != null)
                            {
                                m_logClass.LogException(String.Format("Status Description: {0:s}", response.StatusDescription));
                            }
                            if ((response.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
                               || (response.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailableOrBusy))
                            {
                                bWebRequestSuccess = true;
                            }
                        }
                        catch (Exception e)
                        {
                            if (e.Message.IndexOf("550") >= 0)
                            {
                                m_logClass.LogError(String.Format("[{0:s}] - {1:s}", strMethodName, e.Message));
                                m_logClass.LogError(String.Format("Directory [{0:s}] does not exist", strDirectory));
                                bWebRequestSuccess = true;
                            }
                            else if ((e.Message.IndexOf("FTP") > 0) && (e.Message.IndexOf("HTTP") > 0))
                            {
                                m_logClass.LogException(String.Format("[{0:s}] - {1:s}", strMethodName, e.Message));
                                m_bFtpWebRequestHttpProxyLimitationDetected = true;
                                bWebRequestSuccess = true;
                            }
                            else
                            {
                                m_logClass.LogException(String.Format("[{0:s}] - {1:s}", strMethodName, e.Message));
                                m_ipListClass.IncIpAddressCautions();
                            }
                        }
                    }
                }
                else
                {
                    m_logClass.LogError("Invalid directory");
                }
            }
            catch (Exception e)
            {
                m_ipListClass.IncIpAddressCautions();
                m_logClass.LogException(String.Format("[{0:s}] - {1:s}", strMethodName, e.Message));
                m_strExceptionMessage = e.Message;
            }
            m_logClass.LogRoutineOut(strMethodName);
            return bReturn;
        }
        public bool FtpMakeDirectory(string strDirectory, ref bool bWebRequestSuccess)
        {
            string strMethodName = "FtpMakeDirectory()";
            m_strExceptionMessage = "";
            FtpWebRequest ftpWebRequest = null;
            FtpWebResponse ftpWebResponse = null;
            bool bReturn = false;
            bWebRequestSuccess = false;
            m_logClass.LogRoutineIn(strMethodName);
            try
            {
                if (!String.IsNullOrEmpty(strDirectory))
                {
                    LogServerIPAddresses(strDirectory);
                    if (strDirectory.IndexOf("http://", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        bWebRequestSuccess = true;
                    }
                    else
                    {
                        Uri uriFile = new Uri(strDirectory);
                        ftpWebRequest = (FtpWebRequest)WebRequest.Create(uriFile);
                        ftpWebRequest.KeepAlive = m_bKeepConnectionAlive;
                        if (m_bUseCredentials)
                        {
                            ftpWebRequest.Credentials = new NetworkCredential(m_strUsername, m_strPassword);
                        }
                        ftpWebRequest.Method = WebRequestMethods.Ftp.MakeDirectory;
                        if (!m_bFtpWebRequestHttpProxyLimitationDetected)
                        {
                            switch (m_eProxyOption)
                            {
                                case eProxyOption.NoProxy:
                                    m_logClass.LogStatus(String.Format("Proxy is set to null"));
                                    ftpWebRequest.Proxy = null;
                                    break;
                                case eProxyOption.DefaultProxy:
                                    m_logClass.LogStatus(String.Format("Proxy is set to DefaultWebProxy"));
                                    ftpWebRequest.Proxy = WebRequest.DefaultWebProxy;
                                    break;
                                case eProxyOption.CustomProxy:
                                    ftpWebRequest.Proxy = GetWebProxy();
                                    break;
                            }
                        }
                        else
                        {
                            ftpWebRequest.Proxy = null;
                        }
                        RequestCachePolicy rcp = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                        ftpWebRequest.CachePolicy = rcp;
                        ftpWebRequest.UsePassive = true;
                        try
                        {
                            ftpWebResponse = (FtpWebResponse)ftpWebRequest.GetResponse();
                            m_logClass.LogStatus(String.Format("Status Code: {0:s}", ftpWebResponse.StatusCode.ToString()));
                            m_logClass.LogStatus(String.Format("Status Description: {0:s}", ftpWebResponse.StatusDescription));
                            // A reply other than 257 leaves both the result and bWebRequestSuccess
                            // false.
                            if (ftpWebResponse.StatusCode == FtpStatusCode.PathnameCreated)
                            {
                                bReturn = true;
                                bWebRequestSuccess = true;
                            }
                            try
                            {
                                ftpWebResponse.Close();
                            }
                            catch (Exception e)
                            {
                                m_ipListClass.IncIpAddressCautions();
                                m_logClass.LogException(String.Format("[{0:s}] - System.Net.WebResponse.Close() exception - {1:s}", strMethodName, e.Message));
                            }
                        }
                        catch (WebException e)
                        {
                            FtpWebResponse response = (FtpWebResponse)e.Response;
                            m_logClass.LogException(String.Format("Status Code: {0:s}", response.StatusCode.ToString()));
                            if (ftpWebResponse != null)
                            {
                                m_logClass.LogException(String.Format("Status Description: {0:s}", ftpWebResponse.StatusDescription));
                            }
                        }
                        catch (Exception e)
                        {
                            if (e.Message.IndexOf("550") >= 0)
                            {
                                m_logClass.LogError(String.Format("[{0:s}] - {1:s}", strMethodName, e.Message));
                                m_logClass.LogError(String.Format("Directory [{0:s}] does not exist", strDirectory));
                                bWebRequestSuccess = true;
                            }
                            else if ((e.Message.IndexOf("FTP") > 0) && (e.Message.IndexOf("HTTP") > 0))
                            {
                                m_logClass.LogException(String.Format("[{0:s}] - {1:s}", strMethodName, e.Message));
                                m_bFtpWebRequestHttpProxyLimitationDetected = true;
                                bWebRequestSuccess = true;
                            }
                            else
                            {
                                m_logClass.LogException(String.Format("[{0:s}] - {1:s}", strMethodName, e.Message));
                                m_ipListClass.IncIpAddressCautions();
                            }
                        }
                    }
                }
                else
                {
                    m_logClass.LogError("Invalid directory");
                }
            }
            catch (Exception e)
            {
                m_ipListClass.IncIpAddressCautions();
                m_logClass.LogException(String.Format("[{0:s}] - {1:s}", strMethodName, e.Message));
                m_strExceptionMessage = e.Message;
            }
            m_logClass.LogRoutineOut(strMethodName);
            return bReturn;
        }
        public bool FileIsInDirectoryList(string strUrlFile, ref string strDirectoryList)
        {
            string strMethodName = "FileIsInDirectoryList()";
            bool bReturn = false;
            try
            {
                string strDirectory = strUrlFile;
                if (strDirectory.Substring(strDirectory.Length) != "/")
                {
                    strDirectory = strDirectory.Substring(0, strDirectory.LastIndexOf("/") + 1);
                }
                if (String.IsNullOrEmpty(strDirectoryList))
                {
                    // An empty cache is filled on the first call. If GetDirectoryList fails it
                    // returns "", and the error branch below logs it.
                    strDirectoryList = GetDirectoryList(strDirectory);
                }
                if (!String.IsNullOrEmpty(strDirectoryList))
                {
                    // Rebuilds the cached directory from the text before the last "/" in the
                    // cached string, then compares it with the requested directory to decide
                    // whether to fetch again.
                    string strTempDirectory = strDirectoryList.Substring(0, strDirectoryList.LastIndexOf("/") + 1);
                    if (strDirectory != strTempDirectory)
                    {
                        strDirectoryList = GetDirectoryList(strDirectory);
                    }
                    if (!String.IsNullOrEmpty(strDirectoryList))
                    {
                        // The file name is the text after the last "/". For a URL ending in "/" it
                        // is empty, and IndexOf("") returns 0, which fails the test below.
                        string strFileName = strUrlFile.Substring(strUrlFile.LastIndexOf("/") + 1);
                        // This is a substring search over the raw listing text, so a name that is
                        // part of a longer entry also matches: "a.exe" is found inside "ba.exe".
                        if (strDirectoryList.IndexOf(strFileName) > 0)
                        {
                            bReturn = true;
                        }
                    }
                    else
                    {
                        m_logClass.LogError("Directory list is invalid");
                    }
                }
                else
                {
                    m_logClass.LogError("Could not get a directory list");
                }



            }
            catch (Exception e)
            {
                m_logClass.LogException(String.Format("[{0:s}] - {1:s}", strMethodName, e.Message));
            }
            return bReturn;
        }
        /// <summary>
        /// Fetches a detailed listing with the FTP LIST command and returns the URL's directory
        /// part, a newline, then the server's text. Any failure returns "". This request does not
        /// apply ProxyOption, the limitation flag or the cache policy, so System.Net's defaults are
        /// used for those.
        /// </summary>
        public string GetDirectoryList(string strUrl)
        {
            string strMethodName = "GetDirectoryList()";
            string strReturn = "";
            try
            {
                FtpWebRequest ftpWebRequest = (FtpWebRequest)WebRequest.Create(new Uri(strUrl));
                ftpWebRequest.KeepAlive = m_bKeepConnectionAlive;
                if (m_bUseCredentials)
                {
                    ftpWebRequest.Credentials = new NetworkCredential(m_strUsername, m_strPassword);
                }
                ftpWebRequest.Method = WebRequestMethods.Ftp.ListDirectoryDetails;

                // Get the FTP Server's Response Stream 
                FtpWebResponse ftpResponse = (FtpWebResponse)ftpWebRequest.GetResponse();
                Stream ftpResponseStream = ftpResponse.GetResponseStream();

                // Open a StreamReader to read the stream 
                StreamReader streamReader = new StreamReader(ftpResponseStream);
                strReturn = strUrl.Substring(0, strUrl.LastIndexOf("/") + 1) + "\n" + streamReader.ReadToEnd();
                //Cleanup
                streamReader.Close();
                ftpResponse.Close();

            }
            catch (Exception e)
            {
                m_logClass.LogException(String.Format("[{0:s}] - {1:s}", strMethodName, e.Message));
            }
            return strReturn;
        }

        /// <summary>
        /// Uploads only when the local source file exists. A missing source returns false without
        /// an error line in the log.
        /// </summary>
        public bool FtpUploadFileIfExists(string strSourceFilename, string strTargetFilename)
        {
            string strMethodName = "FtpUploadFileIfExists()";
            m_strExceptionMessage = "";
            bool bReturn = false;
            m_logClass.LogRoutineIn(strMethodName);
            try
            {
                if (File.Exists(strSourceFilename))
                {
                    bReturn = FtpUploadFile(strSourceFilename, strTargetFilename);
                }
            }
            catch (Exception e)
            {
                m_logClass.LogException(String.Format("[{0:s}] - {1:s}", strMethodName, e.Message));
                m_strExceptionMessage = e.Message;
            }
            m_logClass.LogRoutineOut(strMethodName);
            return bReturn;
        }
        /// <summary>
        /// Sends a local file to the target URI with WebClient.UploadFile, using WebClient's
        /// default upload method for that scheme. ProxyOption is applied directly and the
        /// limitation flag is ignored. It returns true as soon as UploadFile returns without
        /// throwing; no check is made on the remote side.
        /// </summary>
        public bool FtpUploadFile(string strSourceFilename, string strTargetFilename)
        {
            string strMethodName = "FtpUploadFile()";
            bool bReturn = false;
            m_strExceptionMessage = "";
            m_logClass.LogRoutineIn(strMethodName);
            try
            {
                if (!String.IsNullOrEmpty(strSourceFilename))
                {
                    // This repeats the existence check, so direct callers also get a logged error
                    // when the source is missing.
                    if (File.Exists(strSourceFilename))
                    {
                        m_logClass.LogStatus(String.Format("Source: [{0:s}]", strSourceFilename));
                        if (!String.IsNullOrEmpty(strTargetFilename))
                        {
                            m_logClass.LogStatus(String.Format("Target: [{0:s}]", strTargetFilename));
                            Uri uriTargetFilename = new Uri(strTargetFilename);
                            WebClient webClient = new WebClient();
                            switch (m_eProxyOption)
                            {
                                case eProxyOption.NoProxy:
                                    m_logClass.LogStatus(String.Format("Proxy is set to null"));
                                    webClient.Proxy = null;
                                    break;
                                case eProxyOption.DefaultProxy:
                                    m_logClass.LogStatus(String.Format("Proxy is set to DefaultWebProxy"));
                                    webClient.Proxy = WebRequest.DefaultWebProxy;
                                    break;
                                case eProxyOption.CustomProxy:
                                    m_logClass.LogStatus(String.Format("Proxy is set to Custom"));
                                    webClient.Proxy = GetWebProxy();
                                    break;
                            }
                            RequestCachePolicy rcp = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                            webClient.CachePolicy = rcp;
                            if (m_bUseCredentials)
                            {
                                webClient.Credentials = new NetworkCredential(m_strUsername, m_strPassword);
                            }
                            webClient.UploadFile(uriTargetFilename, strSourceFilename);
                            bReturn = true;
                        }
                        else
                        {
                            m_logClass.LogError(String.Format("Invalid target for source: [{0:s}]", strSourceFilename));
                        }
                    }
                    else
                    {
                        m_logClass.LogError(String.Format("Source filename [{0:s}] does not exist", strSourceFilename));
                    }
                }
                else
                {
                    m_logClass.LogError(String.Format("Invalid source"));
                }
            }
            catch (Exception e)
            {
                m_logClass.LogException(String.Format("[{0:s}] - {1:s}", strMethodName, e.Message));
                m_strExceptionMessage = e.Message;
            }
            m_logClass.LogRoutineOut(strMethodName);
            return bReturn;
        }
        private void LogServerIPAddresses(string strFilename)
        {
            string strMethodName = "LogServerIPAddresses()";
            m_logClass.LogRoutineIn(strMethodName);
            bool bPrimary = true;
            int iUrlStart = strFilename.IndexOf("//");
            string strFtp = strFilename.Substring(iUrlStart + 2, strFilename.Length - 2 - iUrlStart);
            strFtp = strFtp.Substring(0, strFtp.IndexOf("/"));
            if (strFtp.IndexOf(".com") != -1)
            {
                try
                {
                    int iRetries = 0;
                    // Stops once a first address has been recorded. iRetries rises only when
                    // GetHostEntry throws, so only failed lookups count toward NumberOfRetries.
                    while (bPrimary && (iRetries < m_iNumberOfRetries))
                    {
                        try
                        {
                            IPHostEntry ipEntry = Dns.GetHostEntry(strFtp);
                            m_logClass.LogStatus(String.Format("IP Addresses for: {0:s}", strFtp));
                            foreach (IPAddress ipAddress in ipEntry.AddressList)
                            {
                                if (bPrimary)
                                {
                                    // Only the first address of the first successful lookup is
                                    // handed to the IP list. Later addresses are logged as
                                    // secondary.
                                    m_logClass.LogIpStatus(String.Format("  Primary - {0:s}", ipAddress.ToString()));
                                    m_ipListClass.SetCurrentIpAddress(ipAddress.ToString());
                                    bPrimary = false;
                                }
                                else
                                {
                                    m_logClass.LogIpStatus(String.Format("  Secondary - {0:s}", ipAddress.ToString()));
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            m_logClass.LogException(String.Format("[{0:s}] - {1:s}", strMethodName, e.Message));

                            iRetries++;
                        }
                    }
                }
                catch (Exception e)
                {
                    m_logClass.LogException(String.Format("[{0:s}] - {1:s}", strMethodName, e.Message));
                }

            }

            m_logClass.LogRoutineOut(strMethodName);
        }
        private WebProxy GetWebProxy()
        {
            string strMethodName = "GetWebProxy()";
            WebProxy wpProxy = null;
            m_logClass.LogRoutineIn(strMethodName);
            try
            {
                string strProxy = "";
                // Convert.ToInt32 runs before the URI is built. If it throws, wpProxy stays null
                // and nothing below this line runs.
                strProxy = String.Format("http://{0:s}:{1:d}", this.m_strProxyServer, Convert.ToInt32(this.m_strProxyPort));
                Uri uriProxy = new Uri(strProxy);
                m_logClass.LogStatus(String.Format("Proxy server: [{0:s}]", strProxy));
                m_logClass.LogStatus(String.Format("Proxy server URI: [{0:s}]", uriProxy.ToString()));
                wpProxy = new WebProxy(uriProxy);

                if (!String.IsNullOrEmpty(this.m_strProxyUserName))
                {
                    string strUsername = this.m_strProxyUserName;
                    string strDomain = "";
                    int iIndex = -1;
                    if ((iIndex = this.m_strProxyUserName.IndexOf(@"\")) >= 0)
                    {
                        strDomain = this.m_strProxyUserName.Substring(0, iIndex);
                        int iLength = this.m_strProxyUserName.Length - (iIndex + 1);
                        strUsername = this.m_strProxyUserName.Substring(iIndex + 1, iLength);
                    }
                    m_logClass.LogStatus(String.Format("Proxy Username: [{0:s}]", strUsername));
                    m_logClass.LogStatus(String.Format("Proxy Password: [{0:s}]", String.IsNullOrEmpty(this.m_strProxyUserPassword)
                                                                        ? "** Not Set **" : "** Set **"));
                    NetworkCredential nwcProxyCredentials = null;
                    if (!String.IsNullOrEmpty(strDomain))
                    {
                        m_logClass.LogStatus(String.Format("Domain: [{0:s}]", strDomain));
                        nwcProxyCredentials = new NetworkCredential(strUsername, this.m_strProxyUserPassword, strDomain);
                    }
                    else
                    {
                        // With no backslash, the whole name is used and no domain is attached.
                        nwcProxyCredentials = new NetworkCredential(this.m_strProxyUserName, this.m_strProxyUserPassword);
                    }
                    // The same credential is registered for the Basic, Digest, NTLM and Kerberos
                    // schemes on the proxy URI, so whichever scheme the proxy asks for, a
                    // credential is found.
                    CredentialCache credentialCache = new CredentialCache();
                    credentialCache.Add(uriProxy, "Basic", nwcProxyCredentials);
                    credentialCache.Add(uriProxy, "Digest", nwcProxyCredentials);
                    credentialCache.Add(uriProxy, "NTLM", nwcProxyCredentials);
                    credentialCache.Add(uriProxy, "Kerberos", nwcProxyCredentials);
                    wpProxy.Credentials = credentialCache;
                }
            }
            catch (Exception e)
            {
                m_logClass.LogException(String.Format("[{0:s}] - {1:s}", strMethodName, e.Message));
            }
            m_logClass.LogRoutineOut(strMethodName);
            return wpProxy;

        }

        /// <summary>
        /// Blocks the calling thread for at least iSeconds by checking the clock and sleeping 1000
        /// ms at a time through Kernel32Dll.Sleep. Since it sleeps in whole seconds, the wait can
        /// run up to about one second long: 30 gives about 30 sleeps.
        /// </summary>
        private void SleepForSeconds(int iSeconds)
        {
            string strMethodName = "SleepForSeconds()";
            DateTime startTime;
            DateTime currentTime;
            // TimeSpan(0,0,iSeconds) takes hours, minutes and seconds, so only the seconds field
            // is set. A value above 59 is still valid and carries into minutes.
            TimeSpan ts = new TimeSpan(0,0,iSeconds);
            m_logClass.LogRoutineIn(strMethodName); 
            try
            {
                startTime = DateTime.Now;
                bool bComplete = false;
                while (!bComplete)
                {
                    currentTime = DateTime.Now;
                    // The check uses DateTime.Now, so a change to the system clock during the wait
                    // shortens or lengthens it.
                    if ( startTime.Add(ts) >currentTime)
                    {
                        Kernel32Dll.Sleep(1000);
                    }
                    else
                    {
                        bComplete = true;
                    }
                }
            }
            catch (Exception e)
            {
                m_logClass.LogException(String.Format("[{0:s}] - {1:s}", strMethodName, e.Message));
            }

            m_logClass.LogRoutineOut(strMethodName);    
        }   
    }
}

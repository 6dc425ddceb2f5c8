/*
 * Exercises DownloadClass against the loopback FTP and HTTP servers of the shared ServerFixture,
 * writing fresh files into the served folders and checking both return values and the text log.
 * Several cases check that bSuccess stays true when a server answers that something is missing,
 * which separates a definite no from a failed request.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using IXVEVO.Libraries.Download;
using IXVEVO.Libraries.TextLog;
using Xunit;

namespace IXVEVO.Libraries.Tests
{
    [Collection("Servers")]
    public class DownloadClassTests
    {
        private ServerFixture m_servers;
        private string m_strLogFilename;
        private DownloadClass m_downloadClass;

        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own log file and
        /// DownloadClass while sharing the single ServerFixture of the Servers collection.
        /// </summary>
        public DownloadClassTests(ServerFixture servers)
        {
            m_servers = servers;
            m_strLogFilename = LocalPath(".log");
            m_downloadClass = new DownloadClass(new LogClass(m_strLogFilename), new IpListClass());
        }

        private string LocalPath(string strExtension)
        {
            // A GUID name under the fixture root keeps files of tests in the same collection from
            // colliding; the N format gives 32 hex digits with no dashes.
            return Path.Combine(m_servers.Root, Guid.NewGuid().ToString("N") + strExtension);
        }

        private string LocalFile(string strContent)
        {
            string strPath = LocalPath(".exe");
            File.WriteAllText(strPath, strContent);
            return strPath;
        }

        private string FtpFile(string strContent)
        {
            string strName = Guid.NewGuid().ToString("N") + ".txt";
            File.WriteAllText(Path.Combine(m_servers.FtpPub, strName), strContent);
            return m_servers.FtpUrl + strName;
        }

        private string Log()
        {
            return File.ReadAllText(m_strLogFilename);
        }

        private int LogLines(string strText)
        {
            return File.ReadAllLines(m_strLogFilename).Count(strLine => strLine.Contains(strText));
        }

        [Fact]
        public void FtpFileExists_IsTrueForAFileWithASize_AndHandsHttpUrlsOn()
        {
            bool bSuccess = false;
            Assert.True(m_downloadClass.FtpFileExists(FtpFile("softpaq"), ref bSuccess));
            Assert.True(bSuccess);
            // A file of zero bytes counts as absent, yet bSuccess stays true because the server
            // did answer.
            Assert.False(m_downloadClass.FtpFileExists(FtpFile(""), ref bSuccess));
            Assert.True(bSuccess);
            Assert.False(m_downloadClass.FtpFileExists(m_servers.FtpUrl + "missing.txt", ref bSuccess));
            Assert.True(bSuccess);
            File.WriteAllText(Path.Combine(m_servers.HttpRoot, "http.txt"), "softpaq");
            // An http URL passed to the FTP check is answered through HttpFileExists, as the
            // routine-entry line in the log shows.
            Assert.True(m_downloadClass.FtpFileExists(m_servers.HttpUrl + "http.txt", ref bSuccess));
            Assert.Contains("[RoutineIn] HttpFileExists()", Log());
        }

        [Fact]
        public void HttpFileExists_Is200Yes_301CheckedByOpening_404No()
        {
            bool bSuccess = false;
            File.WriteAllText(Path.Combine(m_servers.HttpRoot, "sp1.exe"), "softpaq");
            Directory.CreateDirectory(Path.Combine(m_servers.HttpRoot, "folder"));
            Assert.True(m_downloadClass.HttpFileExists(m_servers.HttpUrl + "sp1.exe", ref bSuccess));
            Assert.True(bSuccess);
            // python's http.server answers a folder path without a trailing slash with a 301
            // redirect; the class then logs that the file may exist and returns true.
            Assert.True(m_downloadClass.HttpFileExists(m_servers.HttpUrl + "folder", ref bSuccess));
            Assert.Contains("may exist", Log());
            Assert.False(m_downloadClass.HttpFileExists(m_servers.HttpUrl + "missing.exe", ref bSuccess));
            Assert.True(bSuccess);
            Assert.Contains("Status Code: NotFound", Log());
        }

        [Fact]
        public void FtpFileExistsWithRetries_FindsAFileAtOnce_AsksOnceForAMissingOne_AndThreeTimesWhenNoServerAnswers()
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            Assert.True(m_downloadClass.FtpFileExistsWithRetries(FtpFile("softpaq")));
            Assert.True(stopwatch.Elapsed.TotalSeconds < 10);
            TimeSpan tsProcessorTime = Process.GetCurrentProcess().TotalProcessorTime;
            Assert.False(m_downloadClass.FtpFileExistsWithRetries(m_servers.FtpUrl + "missing.txt"));
            // Log counts add up over the test: one FtpFileExists entry from the first call plus
            // one here shows a missing file is asked for only once.
            Assert.Equal(2, LogLines("[RoutineIn] FtpFileExists()"));
            // GetFreePort returns a loopback port with no listener, so every attempt fails to
            // connect; the count rising from 2 to 5 shows three attempts.
            Assert.False(m_downloadClass.FtpFileExistsWithRetries(String.Format("ftp://127.0.0.1:{0:d}/pub/sp1.exe", ServerFixture.GetFreePort())));
            Assert.Equal(5, LogLines("[RoutineIn] FtpFileExists()"));
            // The pauses between attempts must add up to at least 119 seconds of wall time.
            Assert.True(stopwatch.Elapsed.TotalSeconds >= 119);
            // Sleep waits without spinning: SleepForSeconds would otherwise loop for the 120 s
            Assert.True((Process.GetCurrentProcess().TotalProcessorTime - tsProcessorTime).TotalSeconds < 10);
            // Four completed sleeps over the three calls, and no exception line tagged with
            // SleepForSeconds.
            Assert.Equal(4, LogLines("[RoutineOut] SleepForSeconds()"));
            Assert.DoesNotContain("[SleepForSeconds()]", Log());
        }

        [Fact]
        public void FtpGetFileSize_GivesTheRealSize_AnswersForAMissingFile_AndMinusOneForHttp()
        {
            bool bSuccess = false;
            long iFileSize;
            Assert.True(m_downloadClass.FtpGetFileSize(FtpFile("0123456789"), ref bSuccess, out iFileSize));
            Assert.Equal(10, iFileSize);
            Assert.False(m_downloadClass.FtpGetFileSize(m_servers.FtpUrl + "missing.txt", ref bSuccess, out iFileSize));
            Assert.True(bSuccess);
            // For an http URL the size is not fetched: the call reports true with -1, even for a
            // file that was never written.
            Assert.True(m_downloadClass.FtpGetFileSize(m_servers.HttpUrl + "any.exe", ref bSuccess, out iFileSize));
            Assert.Equal(-1, iFileSize);
        }

        [Fact]
        public void FtpDownloadFile_ReplacesTheTarget_FromFtpAndHttp_AndRefusesAnEmptyTarget()
        {
            // The target starts longer than either download, so an exact match afterward proves no
            // tail of the old content is left.
            string strTarget = LocalFile("an older and longer file");
            Assert.True(m_downloadClass.FtpDownloadFile(FtpFile("ftp bytes"), strTarget));
            Assert.Equal("ftp bytes", File.ReadAllText(strTarget));
            File.WriteAllText(Path.Combine(m_servers.HttpRoot, "download.exe"), "http bytes");
            Assert.True(m_downloadClass.FtpDownloadFile(m_servers.HttpUrl + "download.exe", strTarget));
            Assert.Equal("http bytes", File.ReadAllText(strTarget));
            Assert.False(m_downloadClass.FtpDownloadFile(FtpFile("ftp bytes"), ""));
        }

        [Fact]
        public void FtpDownloadFileIfExists_DownloadsAFileThatIsThere()
        {
            string strTarget = LocalPath(".exe");
            Assert.True(m_downloadClass.FtpDownloadFileIfExists(FtpFile("softpaq"), strTarget));
            Assert.Equal("softpaq", File.ReadAllText(strTarget));
        }

        [Fact]
        public void FtpDirectoryExists_TellsAFolderThatIsThereFromOneThatIsNot()
        {
            bool bSuccess = false;
            Assert.True(m_downloadClass.FtpDirectoryExists(m_servers.FtpUrl, ref bSuccess));
            Assert.True(bSuccess);
            Assert.False(m_downloadClass.FtpDirectoryExists(m_servers.FtpUrl + "missing/", ref bSuccess));
            Assert.True(bSuccess);
        }

        [Fact]
        public void FtpMakeDirectory_CreatesTheFolderOnTheServer()
        {
            bool bSuccess = false;
            Assert.True(m_downloadClass.FtpMakeDirectory(m_servers.FtpUrl + "made", ref bSuccess));
            Assert.True(bSuccess);
            Assert.True(Directory.Exists(Path.Combine(m_servers.FtpPub, "made")));
        }

        [Fact]
        public void GetDirectoryList_StartsWithTheFolderUrl_ThenNamesItsFiles()
        {
            string strUrl = FtpFile("softpaq");
            // The listing is newline-separated text whose first line is the folder URL itself,
            // followed by the server's listing lines.
            string[] strLines = m_downloadClass.GetDirectoryList(m_servers.FtpUrl).Split('\n');
            Assert.Equal(m_servers.FtpUrl, strLines[0]);
            // Listing lines end in the file name after a space; TrimEnd drops trailing white space
            // such as a carriage return.
            Assert.Contains(strLines, strLine => strLine.TrimEnd().EndsWith(" " + strUrl.Substring(strUrl.LastIndexOf('/') + 1)));
        }

        [Fact]
        public void FileIsInDirectoryList_ReusesTheListingOfTheSameFolder_AndFetchesAnotherFolderAnew()
        {
            // An empty cached listing forces a fetch; the call stores the fetched listing back
            // through the ref parameter.
            string strDirectoryList = "";
            Assert.True(m_downloadClass.FileIsInDirectoryList(FtpFile("softpaq"), ref strDirectoryList));
            string strLater = FtpFile("softpaq");
            // The second file was written after the listing was cached, so not finding it shows
            // the cached listing was reused for the same folder.
            Assert.False(m_downloadClass.FileIsInDirectoryList(strLater, ref strDirectoryList));
            // A cached listing whose first line names another folder no longer matches, so the
            // next call fetches the pub/ listing anew and finds the file.
            strDirectoryList = "ftp://127.0.0.1/other/\nlisting of another folder";
            Assert.True(m_downloadClass.FileIsInDirectoryList(strLater, ref strDirectoryList));
            Assert.StartsWith(m_servers.FtpUrl, strDirectoryList);
        }

        [Fact]
        public void FtpUploadFile_PutsTheBytesOnTheServer_AndRefusesAMissingSource()
        {
            string strSource = LocalFile("uploaded bytes");
            Assert.True(m_downloadClass.FtpUploadFile(strSource, m_servers.FtpUrl + "up.exe"));
            Assert.Equal("uploaded bytes", File.ReadAllText(Path.Combine(m_servers.FtpPub, "up.exe")));
            // A source path that was never created makes the upload return false and log that the
            // file does not exist.
            Assert.False(m_downloadClass.FtpUploadFile(LocalPath(".exe"), m_servers.FtpUrl + "none.exe"));
            Assert.Contains("does not exist", Log());
        }

        [Fact]
        public void FtpUploadFileIfExists_UploadsOnlyALocalFileThatExists()
        {
            string strSource = LocalFile("uploaded bytes");
            Assert.True(m_downloadClass.FtpUploadFileIfExists(strSource, m_servers.FtpUrl + "upif.exe"));
            Assert.Equal("uploaded bytes", File.ReadAllText(Path.Combine(m_servers.FtpPub, "upif.exe")));
            Assert.False(m_downloadClass.FtpUploadFileIfExists(LocalPath(".exe"), m_servers.FtpUrl + "noneif.exe"));
            Assert.False(File.Exists(Path.Combine(m_servers.FtpPub, "noneif.exe")));
        }

        [Fact]
        public void UseCredentials_LetsUserFtpIn_AndKeepsTheErrorOfAnUnknownUser()
        {
            bool bSuccess = false;
            string strUrl = FtpFile("softpaq");
            // With UseCredentials set, the Username and Password properties are used for the FTP
            // login; the server accepts the name ftp.
            m_downloadClass.UseCredentials = true;
            m_downloadClass.Username = "ftp";
            m_downloadClass.Password = "any";
            Assert.True(m_downloadClass.FtpFileExists(strUrl, ref bSuccess));
            m_downloadClass.Username = "nobody-here";
            Assert.False(m_downloadClass.FtpDownloadFile(strUrl, LocalPath(".exe")));
            Assert.NotEqual("", m_downloadClass.ExceptionMessage);
        }

        [Fact]
        public void CustomProxy_LogsTheDomainAndTheUserOfTheProxyName()
        {
            bool bSuccess = false;
            File.WriteAllText(Path.Combine(m_servers.HttpRoot, "proxied.exe"), "softpaq");
            m_downloadClass.ProxyOption = DownloadClass.eProxyOption.CustomProxy;
            m_downloadClass.ProxyServer = "proxy.example";
            m_downloadClass.ProxyPort = "3128";
            // The expected log lines show the name split at the backslash into domain and user,
            // and server and port joined into an http URL.
            m_downloadClass.ProxyUserName = @"CORP\jdoe";
            m_downloadClass.ProxyUserPassword = "secret";
            Assert.True(m_downloadClass.HttpFileExists(m_servers.HttpUrl + "proxied.exe", ref bSuccess));
            string strLog = Log();
            Assert.Contains("Proxy server: [http://proxy.example:3128]", strLog);
            Assert.Contains("Domain: [CORP]", strLog);
            Assert.Contains("Proxy Username: [jdoe]", strLog);
        }

        [Fact]
        public void Log_WritesEveryStepOfACall_InOrder_WithItsKind()
        {
            bool bSuccess = false;
            long iFileSize;
            m_downloadClass.ProxyOption = DownloadClass.eProxyOption.NoProxy;
            m_downloadClass.FtpGetFileSize(FtpFile("softpaq"), ref bSuccess, out iFileSize);
            // Takes the third and fourth space-separated words of each line, the kind tag and what
            // it names, so any leading fields are ignored.
            string[] strKinds = File.ReadAllLines(m_strLogFilename).Select(strLine => strLine.Split(' ')[2] + " " + strLine.Split(' ')[3]).ToArray();
            // Within one call, LogServerIPAddresses runs before the proxy and status lines are
            // written.
            Assert.Equal(new string[] { "[RoutineIn] FtpGetFileSize()", "[RoutineIn] LogServerIPAddresses()", "[RoutineOut] LogServerIPAddresses()",
                "[Status] Proxy", "[Status] Status", "[RoutineOut] FtpGetFileSize()" }, strKinds);
        }

        [Fact]
        public void ServerIpList_LooksUpOnlyComHosts_NumberOfRetriesTimes()
        {
            bool bSuccess = false;
            // Only the host containing .com is looked up, once per retry: two retries give two
            // exception lines, since a .invalid host never resolves.
            m_downloadClass.NumberOfRetries = 2;
            Assert.False(m_downloadClass.FtpFileExists("ftp://softpaq.com.invalid/pub/sp1.exe", ref bSuccess));
            Assert.Equal(2, LogLines("[Exception] [LogServerIPAddresses()]"));
            Assert.True(m_downloadClass.FtpFileExists(FtpFile("softpaq"), ref bSuccess));
            Assert.DoesNotContain("[IpStatus]", Log());
        }

        [Fact]
        public void Constructor_RefusesAMissingLogOrIpList()
        {
            // Passing null for either dependency surfaces as NullReferenceException, not
            // ArgumentNullException.
            Assert.Throws<NullReferenceException>(() => new DownloadClass(null, new IpListClass()));
            Assert.Throws<NullReferenceException>(() => new DownloadClass(new LogClass(m_strLogFilename), null));
        }
    }
}

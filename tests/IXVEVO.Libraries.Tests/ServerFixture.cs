/*
 * Provides the loopback FTP and HTTP servers the download tests need. The constructor builds a
 * temporary folder tree and sets ownership and permissions on the FTP folders. It then starts both
 * servers on free ports and blocks until each accepts a TCP connection. ServerCollection makes
 * xUnit create one instance shared by every test class in the Servers collection, and Dispose
 * stops both processes and deletes the tree.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace IXVEVO.Libraries.Tests
{
    // Starts the real servers the tests talk to, on loopback, each in a fresh temporary folder:
    // vsftpd (vsftpd.conf) with an anonymous, writable pub/, and python3's http.server.
    public class ServerFixture : IDisposable
    {
        public readonly string Root;
        public readonly string FtpPub;
        public readonly string HttpRoot;
        public readonly string FtpUrl;
        public readonly string HttpUrl;
        private Process m_processFtp;
        private Process m_processHttp;

        public ServerFixture()
        {
            Root = Path.Combine(Path.GetTempPath(), "ixvevo-tests-" + Guid.NewGuid().ToString("N"));
            string strFtpRoot = Path.Combine(Root, "ftp");
            FtpPub = Path.Combine(strFtpRoot, "pub");
            HttpRoot = Path.Combine(Root, "http");
            Directory.CreateDirectory(FtpPub);
            Directory.CreateDirectory(HttpRoot);
            // An empty folder, handed to vsftpd as its secure chroot directory.
            Directory.CreateDirectory(Path.Combine(Root, "empty"));
            Run("chmod", String.Format("755 \"{0:s}\" \"{1:s}\"", Root, strFtpRoot));
            // Tests that upload or make folders rely on pub/ being owned by the ftp user.
            Run("chown", String.Format("ftp \"{0:s}\"", FtpPub));

            int iFtpPort = GetFreePort();
            int iHttpPort = GetFreePort();
            m_processFtp = Start("vsftpd", String.Format("\"{0:s}\" -olisten_port={1:d} \"-oanon_root={2:s}\" \"-osecure_chroot_dir={3:s}\"",
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "vsftpd.conf"), iFtpPort, strFtpRoot, Path.Combine(Root, "empty")));
            m_processHttp = Start("python3", String.Format("-m http.server {0:d} --bind 127.0.0.1 --directory \"{1:s}\"", iHttpPort, HttpRoot));
            // Both URLs end in a slash so tests append file names directly.
            FtpUrl = String.Format("ftp://127.0.0.1:{0:d}/pub/", iFtpPort);
            HttpUrl = String.Format("http://127.0.0.1:{0:d}/", iHttpPort);
            WaitForPort(iFtpPort);
            WaitForPort(iHttpPort);
        }

        public void Dispose()
        {
            // Both servers are ended before the folder they serve is deleted.
            m_processFtp.Kill();
            m_processHttp.Kill();
            Directory.Delete(Root, true);
        }

        private static void Run(string strFileName, string strArguments)
        {
            Start(strFileName, strArguments).WaitForExit();
        }

        private static Process Start(string strFileName, string strArguments)
        {
            ProcessStartInfo processStartInfo = new ProcessStartInfo(strFileName, strArguments);
            processStartInfo.UseShellExecute = false;
            processStartInfo.RedirectStandardOutput = true;
            processStartInfo.RedirectStandardError = true;
            Process process = Process.Start(processStartInfo);
            // Reading both redirected streams asynchronously keeps their pipes drained, so a
            // server process does not stall writing to a full pipe.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        public static int GetFreePort()
        {
            // Port 0 makes the system pick an unused loopback port; the listener is stopped at
            // once so the caller can bind it.
            TcpListener tcpListener = new TcpListener(IPAddress.Loopback, 0);
            tcpListener.Start();
            int iPort = ((IPEndPoint)tcpListener.LocalEndpoint).Port;
            tcpListener.Stop();
            return iPort;
        }

        private static void WaitForPort(int iPort)
        {
            // Up to 100 tries 100 ms apart, about 10 seconds, before giving up with
            // TimeoutException.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", iPort))
                    {
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException(String.Format("No server answered on port {0:d}", iPort));
        }
    }

    [CollectionDefinition("Servers")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}

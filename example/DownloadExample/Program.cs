/*
 * Parses the command-line arguments, builds a DownloadClass with a file log and an IpListClass,
 * attempts the download, and turns the outcome into console messages and an exit code.
 */
using System;
using IXVEVO.Libraries.Download;
using IXVEVO.Libraries.TextLog;

namespace IXVEVO.Libraries.Example
{
    // Downloads a file when it exists: DownloadExample.exe <source URL> <target path> [log path]
    class Program
    {
        static int Main(string[] args)
        {
            // Exit codes are 2 for too few arguments, 0 after a download and 1 otherwise.
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: mono DownloadExample.exe <source URL> <target path> [log path]");
                return 2;
            }
            // With no third argument the log goes beside the target, so a target of out.bin logs
            // to out.bin.log.
            string strLogFilename = (args.Length > 2) ? args[2] : args[1] + ".log";
            DownloadClass downloadClass = new DownloadClass(new LogClass(strLogFilename), new IpListClass());
            if (downloadClass.FtpDownloadFileIfExists(args[0], args[1]))
            {
                Console.WriteLine(String.Format("Downloaded [{0:s}] to [{1:s}]", args[0], args[1]));
                return 0;
            }
            Console.WriteLine(String.Format("Nothing was downloaded: [{0:s}]", downloadClass.ExceptionMessage));
            Console.WriteLine(String.Format("Log: [{0:s}]", strLogFilename));
            return 1;
        }
    }
}

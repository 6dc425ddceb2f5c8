/*
 * Appends timestamped lines, each tagged with its kind, to one text file; every public method
 * passes its own kind label to a shared private writer.
 */
using System;
using System.IO;

namespace IXVEVO.Libraries.TextLog
{
    public class LogClass
    {
        /// <summary>
        /// Target of every append; each write opens and closes the file, so nothing stays open
        /// between calls.
        /// </summary>
        private string m_strLogFilename = "";
        public LogClass(string strLogFilename)
        {
            m_strLogFilename = strLogFilename;
        }
        public void LogRoutineIn(string strText)
        {
            WriteLine("RoutineIn", strText);
        }
        public void LogRoutineOut(string strText)
        {
            WriteLine("RoutineOut", strText);
        }
        public void LogStatus(string strText)
        {
            WriteLine("Status", strText);
        }
        public void LogWarning(string strText)
        {
            WriteLine("Warning", strText);
        }
        public void LogError(string strText)
        {
            WriteLine("Error", strText);
        }
        public void LogException(string strText)
        {
            WriteLine("Exception", strText);
        }
        public void LogIpStatus(string strText)
        {
            WriteLine("IpStatus", strText);
        }
        private void WriteLine(string strKind, string strText)
        {
            // Trailing whitespace is trimmed so text ending in a newline leaves no blank line;
            // timestamps use local time to the millisecond.
            File.AppendAllText(m_strLogFilename, String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1:s}] {2:s}{3:s}", DateTime.Now, strKind, strText.TrimEnd(), Environment.NewLine));
        }
    }
}

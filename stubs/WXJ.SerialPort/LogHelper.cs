// Stands in for the WXJ.SerialPort library's logging, which no registry serves.
using System;
using System.IO;

namespace WXJ.SerialPort
{
    /// <summary>
    /// The log files, each written as NAME.txt in the Log folder.
    /// </summary>
    public enum LogFile
    {
        Debug,
        SERIAL
    }

    /// <summary>
    /// Appends lines to the log files beside the program. It is called from catch blocks, so it
    /// never throws.
    /// </summary>
    public static class LogHelper
    {
        private static readonly object _Lock = new object();

        public static void WriteLog(LogFile file, Type type, string message)
        {
            try
            {
                string folder = Path.Combine(AppContext.BaseDirectory, "Log");
                string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}{3}",
                    DateTime.Now, type?.FullName, message, Environment.NewLine);
                lock (_Lock)
                {
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, file + ".txt"), line);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}

using System;
using System.Configuration;
using System.IO;
using System.Web.Hosting;

namespace FT
{
    /// <summary>Appends one line per call to a daily log file in the folder set by LOG_FOLDER in Web.config.</summary>
    public static class LogWriter
    {
        private static readonly object FileLock = new object();

        public static void WriteLog(string page, string method, string message, string module = "")
        {
            try
            {
                string folder = ConfigurationManager.AppSettings["LOG_FOLDER"] ?? "~/App_Data/logs";
                if (folder.StartsWith("~"))
                {
                    folder = HostingEnvironment.MapPath(folder) ?? folder.TrimStart('~', '/');
                }
                Directory.CreateDirectory(folder);
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " | " + module + " | " + page + " | " + method + " | " + message + Environment.NewLine;
                lock (FileLock)
                {
                    File.AppendAllText(Path.Combine(folder, "DP_" + DateTime.Now.ToString("yyyyMMdd") + ".log"), line);
                }
            }
            catch (IOException ex)
            {
                // A log that cannot be written must not stop the page; the host's trace gets the reason.
                System.Diagnostics.Trace.TraceError("LogWriter: " + ex.Message);
            }
        }
    }
}

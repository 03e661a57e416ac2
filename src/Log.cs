using System;
using System.IO;

namespace AdlamOffice
{
    // A time-stamped line per event, appended to ADLaMOffice.log in the temp folder.
    // Logging never throws: a failure to write is ignored.
    public static class Log
    {
        private static readonly object gate = new object();

        public static void Write(string message)
        {
            try
            {
                lock (gate)
                    File.AppendAllText(Path.Combine(Path.GetTempPath(), "ADLaMOffice.log"),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
            }
            catch { }
        }

        public static void Error(string where, Exception ex)
        {
            Write("ERROR " + where + ": " + ex);
        }
    }
}

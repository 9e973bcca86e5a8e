using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using App.Strings;

namespace Overlay
{
    /// <summary>
    /// Appends diagnostic lines (a title, the error or detail text, and where it happened) to the
    /// log file beside the program. The render thread and the UI thread both write, so writes are
    /// serialised.
    /// </summary>
    public static class Logger
    {
        private static readonly object Gate = new object();

        public static void Log(string title, Exception error, string context)
        {
            Log(title, error?.ToString(), context);
        }

        public static void Log(string title, string detail, string context)
        {
            string line = DateTime.Now.ToString(CultureInfo.InvariantCulture) + StringTable.GetString265() + title + StringTable.GetString265() + detail + StringTable.GetString265() + context + Environment.NewLine;
            lock (Gate)
            {
                File.AppendAllText(Application.StartupPath + StringTable.LogFileName(), line);
            }
        }

        // The other names the code calls the two writes by.
        public static void Error(string title, Exception error, string context) => Log(title, error, context);
        public static void Error(string title, string detail, string context) => Log(title, detail, context);
        public static void LogError(string title, Exception error) => Log(title, error, null);
        public static void LogException(string title, Exception error, string context) => Log(title, error, context);
    }
}

/*
 * Writes timestamped lines to one log file per local day. The lock makes calls through this one
 * instance take turns, and the folder is created on each call, so deleting it while the program
 * runs does not stop logging.
 */
using System;
using System.IO;

namespace Telsavex.Core.Utils
{
    /// <summary>Appends lines to Log/yyyy-MM-dd.log in the program's folder.</summary>
    public sealed class LogManager
    {
        private readonly object _sync = new();

        public static LogManager Instance { get; } = new();

        public void Log(string message)
        {
            lock (_sync)
            {
                var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, $"{DateTime.Now:yyyy-MM-dd}.log"),
                    $"{DateTime.Now:HH:mm:ss.fff} {message}{Environment.NewLine}");
            }
        }
    }
}

/*
 * Writes timestamped ERROR and WARNING lines. Until InitializeFileLogging sets a path, lines go to
 * the error console; after that they are appended to Cyritor.log in the given folder. A single
 * lock serializes the writes, so calls from any thread produce whole lines.
 */
using System;
using System.IO;

namespace Cyritor.Shared.Classes
{
    /// <summary>
    /// Writes log lines to Cyritor.log in the folder given to InitializeFileLogging, before that to
    /// the error console.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// The lock keeps lines from different threads from interleaving or clashing on the file.
        /// </summary>
        private static readonly object s_lock = new object();
        private static string s_filePath;

        public static void InitializeFileLogging(string folder)
        {
            // CreateDirectory does nothing if the folder already exists. Lines logged before this
            // call stay on the console and are not copied to the file.
            Directory.CreateDirectory(folder);
            s_filePath = Path.Combine(folder, "Cyritor.log");
        }

        public static void Error(string message, Exception exception = null)
        {
            // The exception is appended as its ToString text, which includes its type, message and
            // stack trace.
            Write("ERROR", exception == null ? message : message + " " + exception);
        }

        public static void Warning(string message)
        {
            Write("WARNING", message);
        }

        private static void Write(string level, string message)
        {
            // The timestamp uses local time, followed by the level and the message, all on one
            // line.
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {level} {message}";
            lock (s_lock)
            {
                if (s_filePath == null)
                {
                    Console.Error.WriteLine(line);
                }
                else
                {
                    // AppendAllText creates the file if needed, and it opens and closes the file
                    // for each line.
                    File.AppendAllText(s_filePath, line + Environment.NewLine);
                }
            }
        }
    }
}

using System;
using System.IO;

namespace Shared.Utils
{
    /// <summary>
    /// The game's log: every line goes to the console, and also to the log file when LogToFile is
    /// set and a file is open. Writing with no file open only echoes to the console.
    /// </summary>
    public static class Log
    {
        private static StreamWriter logFile;

        public static bool LogToFile { get; set; }

        /// <summary>
        /// Starts the file afresh, creating its folder when it does not exist yet.
        /// </summary>
        public static void OpenLogFile(string path)
        {
            CloseLogFile();

            string folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            logFile = new StreamWriter(path, false);
            // Flushed on every write, so the file holds everything logged before a crash.
            logFile.AutoFlush = true;
        }

        public static void CloseLogFile()
        {
            if (logFile != null)
            {
                logFile.Close();
                logFile = null;
            }
        }

        public static void Write(string text)
        {
            Console.Write(text);
            if (LogToFile && logFile != null)
            {
                logFile.Write(text);
            }
        }

        public static void WriteLine(string text)
        {
            Write(text + Environment.NewLine);
        }

        public static void WriteLine()
        {
            WriteLine("");
        }

        public static void Print(string text)
        {
            WriteLine(text);
        }
    }
}

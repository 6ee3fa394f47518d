/*
 * Writes levelled log lines through one shared instance: Info and Error both pass through Write,
 * which tags the line with the level and appends it to the file.
 */
using System;
using System.IO;

namespace launcher
{
    /// <summary>
    /// Appends one line per message, with the time, to launcher.log beside the program.
    /// </summary>
    public class SimpleLogger
    {
        /// <summary>
        /// Marked volatile so that a thread reading a non-null instance in the double check below
        /// also sees the object fully built.
        /// </summary>
        private static volatile SimpleLogger instance;
        private static object syncRoot = new Object();

        private readonly string logPath = Path.Combine(AppContext.BaseDirectory, "launcher.log");

        private SimpleLogger()
        {
        }

        public static SimpleLogger Instance {
            get {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        // Checked again inside the lock because another thread may have created
                        // the instance between the first check and taking the lock.
                        if (instance == null)
                            instance = new SimpleLogger();
                    }
                }

                return instance;
            }
        }

        public void Info(string message)
        {
            Write("INFO", message);
        }

        public void Error(string message)
        {
            Write("ERROR", message);
        }

        private void Write(string level, string message)
        {
            // Takes the same lock as instance creation, so concurrent calls in this process append
            // one line at a time; AppendAllText creates the file on first write.
            lock (syncRoot)
            {
                File.AppendAllText(logPath, String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, level, message, Environment.NewLine));
            }
        }
    }
}

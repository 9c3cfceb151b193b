/*
 * Every public log method reduces to Write, which prints one line with the time, the level, an
 * optional app name and the text; the app variants insert the name, and the others omit it. Lines
 * reach only the listeners that Trace holds, so before AddFileListeners runs they go wherever
 * Trace already writes.
 */
namespace Queue.Helper
{
    using System;
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    /// Timestamped trace lines through System.Diagnostics.Trace. AddFileListeners adds, once only,
    /// a listener writing &lt;app&gt;.log in the program's folder and one for the console.
    /// </summary>
    public static class NTrace
    {
        /// <summary>
        /// Guards listenersAdded so that concurrent first calls add the listeners just once.
        /// </summary>
        private static readonly object lck = new object();
        private static bool listenersAdded = false;

        public static void AddFileListeners(string app)
        {
            lock (lck)
            {
                if (listenersAdded) return;
                listenersAdded = true;
                // AutoFlush pushes each line to the file at once, so lines survive an abrupt
                // process exit.
                Trace.AutoFlush = true;
                Trace.Listeners.Add(new TextWriterTraceListener(Path.Combine(FileHelper.AssemblyFolder, app + ".log")));
                Trace.Listeners.Add(new ConsoleTraceListener());
            }
        }

        public static void LogAppMessage(string app, string format, params object[] args)
        {
            Write(app, "INFO", Format(format, args));
        }

        public static void LogMessage(string format, params object[] args)
        {
            Write(null, "INFO", Format(format, args));
        }

        public static void LogAppError(string app, Exception ex)
        {
            Write(app, "ERROR", ex.ToString());
        }

        public static void LogAppError(string app, string format, params object[] args)
        {
            Write(app, "ERROR", Format(format, args));
        }

        public static void LogError(string msg)
        {
            Write(null, "ERROR", msg);
        }

        public static void LogError(Exception ex)
        {
            Write(null, "ERROR", ex.ToString());
        }

        public static void LogError(string app, Exception ex)
        {
            Write(app, "ERROR", ex.ToString());
        }

        /// <summary>
        /// A text that is no valid format string, or has no arguments, is written as it is.
        /// </summary>
        private static string Format(string format, object[] args)
        {
            // Without arguments the text skips string.Format, so braces in it, such as JSON, are
            // kept.
            if (args == null || args.Length == 0) return format;
            try
            {
                return string.Format(format, args);
            }
            catch (FormatException)
            {
                // For example, "a {1}" with the single argument x throws, which gives "a {1} x".
                return format + " " + string.Join(",", args);
            }
        }

        private static void Write(string app, string level, string text)
        {
            // For example, LogAppMessage("Svc", "port {0}", 80) writes the timestamp, then "
            // [INFO] Svc port 80".
            Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}]{2} {3}", DateTime.Now, level,
                string.IsNullOrEmpty(app) ? "" : " " + app, text));
        }
    }
}

/*
 * A static logging front end that writes to two sinks. The first is a daily local text file under
 * LogPath, which is skipped while a debugger is attached. The second is the Serilog ILogger that
 * CreateLogger resolves. Until CreateLogger runs, only the local file is written, and LogInfo and
 * LogWarning do nothing. CreateLogger also subscribes to messenger messages, so other code can log
 * errors or write to a named folder through messages. Failures inside logging are swallowed
 * everywhere except LogLocalSpec. One shared lock serializes the appends to both file kinds.
 */
using System;
using System.IO;
using System.Text;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Serilog;

namespace Helpers
{
    public static class Logger
    {
        /// <summary>
        /// The date is taken once, at type initialization, so a long-running process keeps
        /// appending to the file named for its first day.
        /// </summary>
        private static string fileName = string.Format("{1}_{0:yyyy-MM-dd}.txt", DateTime.Now, @"Communicator_Log");

        /// <summary>
        /// The folder used by LogLocal. If it is null, the concatenation treats it as empty and the
        /// path starts with a backslash.
        /// </summary>
        public static string LogPath;
        private static ILogger LoggerService;
        /// <summary>
        /// Serializes file appends within this process only.
        /// </summary>
        private static object lockObj= new object();

        public static void LogError(Exception ex)
        {
            LogError(ex, null);
        }

        public static void LogError(Exception ex, string note)
        {
            // The local file is written first; LogLocal catches its own errors, so the Serilog
            // call still runs if it fails.
            LogLocal(ex, note);
            try
            {
                if(LoggerService!=null)
                    LoggerService.Error(ex, note);
            }
            catch (Exception)
            {
            }
        }

        public static void LogFatal(Exception ex, string note= "")
        {
            try
            {
                LogLocal(ex, note);
                if (LoggerService != null)
                {
                    // An empty note is replaced by the exception message for Serilog only. The
                    // local entry has already been written with the original note.
                    if (string.IsNullOrEmpty(note))
                        note = ex.Message;
                    LoggerService.Fatal(ex, note);
                }
            }
            catch (Exception)
            {
            }
        }

        public static void LogDiagnostic(string note)
        {
            // Diagnostics always go to the local file, not only to Serilog.
            LogLocal(null, note);
            LogInfo(note);
        }

        public static void LogInfo(string note)
        {
            try
            {
                if (LoggerService != null)
                    LoggerService.Information(note);
            }
            catch (Exception)
            {
            }
        }

        public static void LogWarning(string note)
        {
            try
            {
                if (LoggerService != null)
                    LoggerService.Warning(note);
            }
            catch (Exception)
            {
            }
        }

        private static void LogLocal(Exception ex, string note = "")
        {
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                try
                {
                    StringBuilder message = new StringBuilder();
                    // The file name comes from the current date on every call, so local files roll
                    // over daily, unlike fileName.
                    string fpath = LogPath + "\\" + System.DateTime.Now.ToString("yyyyMMdd") + ".log";

                    message.AppendLine("*** START ***");
                    message.AppendLine(System.DateTime.Now.TimeOfDay.ToString());
                    message.Append("NOTE: ");
                    message.AppendLine(note);
                    message.AppendLine();

                    int level = 1;
                    // Walks the inner-exception chain, numbering the levels from 1. With no
                    // exception, only the note is written.
                    while (ex != null)
                    {
                        message.Append("Exception level ");
                        message.AppendLine((level++).ToString());
                        message.Append("Type: ");
                        message.AppendLine(ex.GetType().Name);
                        message.Append("Message: ");
                        message.AppendLine(ex.Message);
                        message.Append("Stack trace: ");
                        message.AppendLine(ex.StackTrace);
                        message.AppendLine();

                        ex = ex.InnerException;
                    }

                    message.AppendLine("*** END ***");
                    message.AppendLine();

                    lock (lockObj)
                    {
                        System.IO.File.AppendAllText(fpath, message.ToString());
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        internal static void CreateLogger()
        {
            // SimpleIoc must already hold an ILogger registration when this runs.
            LoggerService = SimpleIoc.Default.GetInstance<ILogger>();
            // The resolved logger also serves as the recipient token for both subscriptions.
            Messenger.Default.Register<LoggerMessage>(LoggerService, LoggerMessageReceived);
            Messenger.Default.Register<LocalLogMessage>(LoggerService, LogLocalInfoMessageReceived);
        }

        private static void LogLocalInfoMessageReceived(LocalLogMessage obj)
        {
            LogLocalSpec(obj.LogMessage, obj.DirectoryName);
        }

        public static void LogLocalSpec(string message,string dirName)
        {
            // The folder sits directly under the root of drive C and is created if it is missing.
            // There is no try/catch here, so I/O errors reach the caller or the message sender.
            string folderPath = @"C:\" + dirName + @"\";
            if (!Directory.Exists(folderPath)) Directory.CreateDirectory(folderPath);
            string filePath = Path.Combine(folderPath, fileName);
            lock (lockObj)
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Append, FileAccess.Write))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        // A dashed separator line precedes each entry.
                        string messege = "-------------------------------------------------------" + Environment.NewLine + message.ToString();
                        sw.WriteLine(messege);
                    }
                }
            }
        }
        private static void LoggerMessageReceived(LoggerMessage message)
        {
            LogError(message.Exception, message.Note);
        }
    }
}

/*
 * Writes diagnostic messages to the Windows Application event log under the Dalnolin source, and
 * also to a plain text file, daily hand-report files and .evtx exports. Information, Warning,
 * Crash and Error each hand their work to a thread-pool task, so callers return before the entry
 * is written and entries from separate calls can land in any order. They share one static
 * DalnolinEventLog and the version string from SetVersionNumber. That string is read only when
 * each task runs, so entries logged before it is set show an empty version.
 */
using Dalnolin.Log.Models;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Dalnolin.Log
{
    public static class Logger
    {
        private const string separator = "--------------------------------------------------------------------------------------------------------------------";
        private static string _versionNumber;
        /// <summary>
        /// The file is in the machine-wide common application data folder, so every user account on
        /// the machine appends to the same file.
        /// </summary>
        private static string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalnolin", "log_dalnolin.txt");

        /// <summary>
        /// Created once when Logger is first used. Its constructor may register the event source,
        /// so any error from that registration surfaces on the first use of Logger.
        /// </summary>
        private static DalnolinEventLog _logger = new DalnolinEventLog();

        /// <summary>
        /// Appends a block holding a separator line, the entry type name and the content; WriteLine
        /// adds a blank line after AppendLine's newline. Any failure, such as missing folder rights
        /// or a locked file, is swallowed, so this method never throws to its caller.
        /// </summary>
        public static void LogToTextFile(string content, EventLogEntryType logType)
        {
            try
            {
                var logDirectory = new DirectoryInfo(Path.GetDirectoryName(logPath));

                if (!logDirectory.Exists)
                    logDirectory.Create();

                if (!File.Exists(logPath))
                    File.CreateText(logPath).Close();

                using (var sw = File.AppendText(logPath))
                {
                    var dataToLog = new StringBuilder();
                    dataToLog.AppendLine(separator);
                    dataToLog.AppendLine(logType.ToString());
                    dataToLog.AppendLine(content);
                    sw.WriteLine(dataToLog.ToString());
                    sw.Close();
                }
            }
            catch
            {
                // ignored
            }
        }

        public static void SetVersionNumber(string number)
        {
            _versionNumber = number;
        }

        /// <summary>
        /// Exports the Application event log to a timestamped .evtx file in the given folder, or in the temp folder when none is given
        /// </summary>
        /// <returns>FileInfo object for the exported log</returns>
        public static FileInfo ExportTo(string user, string exportPath = "")
        {
            try
            {
                var fullpath = "";

                // The name passes through RemoveInvalidChars, which drops spaces, slashes and
                // colons that a user name or a localized AM/PM designator could bring in. If the
                // regex times out, the name becomes empty.
                var filename = RemoveInvalidChars(string.Format("Log-{0}-{1:yyyy-MM-dd_hh-mm-ss-tt}.evtx", user, DateTime.Now));
                var tempPath = Path.GetTempPath();

                // Only the empty string selects the temp folder. A null exportPath fails this
                // comparison and reaches Path.Combine, which throws; the error is then logged and
                // rethrown.
                if (exportPath != "")
                {
                    fullpath = Path.Combine(exportPath, filename);
                }
                else
                    fullpath = Path.Combine(tempPath, filename);

                var session = new EventLogSession();
                session.ExportLogAndMessages("Application", PathType.LogName, "*", fullpath);
                session.Dispose();
                return new FileInfo(fullpath);
            }
            catch (Exception ex)
            {
                Error("Error on Log Export\r\n\r\n{0}", ex);
                throw;
            }
        }

        private static string RemoveInvalidChars(string strIn)
        {
            // Use RegEx.Replace on the input string to replace all chars other than alphanumeric, dot (.), hyphen (-), underscore (_), or at (@)
            try
            {
                // For a user named "J Doe/x", the name becomes "Log-JDoex-...", because the space
                // and the slash are removed.
                return Regex.Replace(strIn, @"[^\w\.@-]", "", RegexOptions.None, TimeSpan.FromSeconds(1.5));
            }
            catch (RegexMatchTimeoutException)
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// The exception text is appended beforehand and no args are passed, so braces in a stack
        /// trace are never read as format placeholders. The Warning and Error overloads work the
        /// same way.
        /// </summary>
        public static void Information(string message, Exception ex)
        {
            Information(message + string.Format("\nException:\n{0}", ex.ToString()));
        }

        public static void Information(string message, params object[] args)
        {
            Task.Factory.StartNew(() =>
            {
                // Formatting runs inside the task and only when args are given, so a message with
                // literal braces and no args is logged unchanged.
                if (args.Length > 0)
                    message = string.Format(message, args);

                try
                {
                    var headerTime = DateTime.UtcNow.ToString();
                    headerTime = headerTime + " (" + _versionNumber + ")" + "\n\n";

                    // The 30000 limit is checked on the message alone and the header is added
                    // afterwards. A 40000-character message is cut to its first 30000 characters
                    // and then written with the header in front.
                    if (IsLengthOk(message))
                        _logger.WriteEntry(headerTime + message, EventLogEntryType.Information);
                    else
                    {
                        _logger.WriteEntry(headerTime + message.Substring(0, 30000), EventLogEntryType.Information);
                    }
                }
                catch (Exception ex)
                {
                    // A failed write is passed to Error, which queues one more task to log that
                    // failure.
                    Error("Error logging something", ex);
                }
            });
        }

        public static void Warning(string message, Exception ex)
        {
            Warning(message + string.Format("\nException:\n{0}", ex.ToString()));
        }

        public static void Warning(string message, params object[] args)
        {
            Task.Factory.StartNew(() =>
            {
                var headerTime = DateTime.UtcNow.ToString();
                headerTime = headerTime + " (" + _versionNumber + ")" + "\n\n";

                if (args.Length > 0)
                    message = string.Format(message, args);

                try
                {
                    if (IsLengthOk(message))
                        _logger.WriteEntry(headerTime + message, EventLogEntryType.Warning);
                    else
                        _logger.WriteEntry(headerTime + message.Substring(0, 30000), EventLogEntryType.Warning);
                }
                catch (Exception ex)
                {
                    Error("Error logging something", ex);
                }
            });
        }

        /// <summary>
        /// Unlike the other levels, a message of 30000 characters or more is dropped with no entry
        /// written at all.
        /// </summary>
        public static void Crash(string message, params object[] args)
        {
            Task.Factory.StartNew(() =>
            {
                if (args.Length > 0)
                    message = string.Format(message, args);

                try
                {
                    if (IsLengthOk(message))
                    {
                        var headerTime = DateTime.UtcNow.ToString();
                        headerTime = headerTime + " (" + _versionNumber + ")" + "\n\n";
                        _logger.WriteEntry(headerTime + message, EventLogEntryType.Error);
                    }
                }
                catch (Exception ex)
                {
                    Error("Error logging something", ex);
                }
            });
        }

        public static void Error(string message, Exception ex)
        {
            Error(message + string.Format("\r\nException:\r\n{0}", ex.ToString()));
        }

        public static void Error(string message, params object[] args)
        {
            Task.Factory.StartNew(() =>
            {
                if (args.Length > 0)
                    message = string.Format(message, args);

                try
                {
                    var headerTime = DateTime.UtcNow.ToString();
                    headerTime = headerTime + "(" + _versionNumber + ")" + "\n\n";

                    if (IsLengthOk(message))
                        _logger.WriteEntry(headerTime + message, EventLogEntryType.Error);
                    else
                        _logger.WriteEntry(headerTime + message.Substring(0, 30000), EventLogEntryType.Error);
                }
                catch (Exception ex)
                {
                    Error("Error logging something", ex);
                }
            });
        }

        /// <summary>
        /// Writes one report per call into a file named dd-MM-yyyy.txt from the local date, so all
        /// reports from one day share a file. Each report is a banner, the notifications array as
        /// JSON, a blank line, and then each notification followed by a blank line. Errors go only
        /// to the console and are not rethrown, so the returned task completes normally.
        /// </summary>
        public async static Task LogHand(string[] handNotifications)
        {
            try
            {
                var targetDirectory = new DirectoryInfo(LogPaths.HandLogDirectory);

                if (!targetDirectory.Exists)
                    targetDirectory.Create();

                var logfile = new FileInfo(Path.Combine(LogPaths.HandLogDirectory, DateTime.Today.ToString("dd-MM-yyyy") + ".txt"));

                var logString = new StringBuilder();

                logString.AppendLine("************ Hand Report ***********");
                // For the input ["a","b"], this writes ["a","b"] as one JSON line; the loop below
                // then repeats each item on its own line.
                logString.Append(ObjectDumper.DeepDump(handNotifications));
                logString.AppendLine();
                logString.AppendLine();

                foreach (var notification in handNotifications)
                {
                    logString.AppendLine(notification);

                    logString.AppendLine();
                }

                // Appends to an existing day file and otherwise creates it. Both writers are
                // disposed before the method ends, which flushes the text.
                if (logfile.Exists)
                {
                    using (var writer = logfile.AppendText())
                    {
                        await writer.WriteLineAsync(logString.ToString());
                    }
                }
                else
                {
                    using (var fileStream = File.Create(logfile.FullName))
                    {
                        using (var writer = new StreamWriter(fileStream))
                        {
                            await writer.WriteLineAsync(logString.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Exception Reporting File:\r\n{0}", ex));
            }
        }

        /// <summary>
        /// Returns true only below 30000 characters: a 29999-character message passes and a
        /// 30000-character one fails. A null message throws here.
        /// </summary>
        public static bool IsLengthOk(string message)
        {
            return message.Length < 30000;
        }
    }
}

/*
 * Checks the static Logger against the real Application event log and the files it writes. Each
 * test puts a fresh GUID into its messages so that it can pick out its own entries among those of
 * other tests and earlier runs. Event log writes land later, so tests poll for them through
 * WaitForEntry. The tests share the logger's static state, such as the version number, and the
 * machine-wide log and files.
 */
using Dalnolin.Log.Models;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Dalnolin.Log.Tests
{
    public class LoggerTests
    {
        private static readonly string NewLine = Environment.NewLine;

        // Logger writes on a task: wait (bounded) for the entry that holds the test's own text
        private static EventLogEntry WaitForEntry(string text)
        {
            // 100 tries with a 100 ms sleep between them give up after about ten seconds.
            for (var tries = 0; tries < 100; tries++)
            {
                var entries = new EventLog("Application").Entries;
                // Scans from the newest entry back, so a fresh match is found without walking the
                // whole log.
                for (var i = entries.Count - 1; i >= 0; i--)
                {
                    if (entries[i].Message.Contains(text))
                        return entries[i];
                }
                Thread.Sleep(100);
            }
            // The message names the searched text so that a failing test shows which entry never
            // arrived.
            throw new Exception("No event log entry holds " + text + "; is MONO_EVENTLOG_TYPE set?");
        }

        [Fact]
        public void InformationWritesFormattedEntryWithVersion()
        {
            var id = Guid.NewGuid().ToString();
            Logger.SetVersionNumber("9.8.7");
            Logger.Information("Player {0} joined table {1}", id, 42);

            // The format arguments must already be substituted into the stored message.
            var entry = WaitForEntry("Player " + id + " joined table 42");
            Assert.Equal("Dalnolin", entry.Source);
            Assert.Equal(EventLogEntryType.Information, entry.EntryType);
            // The version set just before appears in parentheses inside the message.
            Assert.Contains("(9.8.7)", entry.Message);
        }

        [Fact]
        public void WarningErrorAndCrashWriteTheirOwnEntryTypes()
        {
            var id = Guid.NewGuid().ToString();
            Logger.Warning("warning " + id);
            Logger.Error("error " + id);
            Logger.Crash("crash " + id);

            Assert.Equal(EventLogEntryType.Warning, WaitForEntry("warning " + id).EntryType);
            Assert.Equal(EventLogEntryType.Error, WaitForEntry("error " + id).EntryType);
            // Crash has no entry type of its own and is expected to be stored as Error.
            Assert.Equal(EventLogEntryType.Error, WaitForEntry("crash " + id).EntryType);
        }

        [Fact]
        public void ExceptionOverloadsAppendTheException()
        {
            var id = Guid.NewGuid().ToString();
            var ex = new InvalidOperationException("table closed " + id);
            Logger.Information("information " + id, ex);
            Logger.Warning("warning " + id, ex);
            Logger.Error("error " + id, ex);

            // Each entry should hold the exception's text in the "type: message" form.
            foreach (var level in new[] { "information", "warning", "error" })
                Assert.Contains("System.InvalidOperationException: table closed " + id, WaitForEntry(level + " " + id).Message);
        }

        [Fact]
        public void LongMessageIsCutTo30000Characters()
        {
            var id = Guid.NewGuid().ToString();
            // The message is 36 GUID characters plus 30000 x's plus TAIL, 30040 in all. The first
            // 30000 are the GUID and 29964 x's, so TAIL and the last 36 x's must be dropped.
            // EndsWith leaves room for text the logger puts before the message.
            var message = id + new string('x', 30000) + "TAIL";
            Logger.Information(message);

            // The entry is found by the GUID, which sits at the start and survives the cut.
            var entry = WaitForEntry(id);
            Assert.EndsWith(message.Substring(0, 30000), entry.Message);
        }

        [Fact]
        public void LogToTextFileAppendsEachBlock()
        {
            var id = Guid.NewGuid().ToString();
            Logger.LogToTextFile("first " + id, EventLogEntryType.Warning);
            Logger.LogToTextFile("second " + id, EventLogEntryType.Error);

            // The file is read right after the calls, with no wait, so the test expects
            // LogToTextFile to finish writing before it returns. The file keeps earlier runs'
            // text, so the test searches for its own blocks.
            var text = File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalnolin", "log_dalnolin.txt"));
            // Each block is a line of 116 dashes, then the entry type's name, then the message.
            var separator = new string('-', 116) + NewLine;
            var first = text.IndexOf(separator + "Warning" + NewLine + "first " + id + NewLine);
            Assert.True(first >= 0);
            // The second block must come after the first, so blocks are appended in call order.
            Assert.True(text.IndexOf(separator + "Error" + NewLine + "second " + id + NewLine) > first);
        }

        [Fact]
        public async Task LogHandWritesAndAppendsTodaysReport()
        {
            var id = Guid.NewGuid().ToString();
            // Each report is awaited, so both are on disk before the file is read.
            await Logger.LogHand(new[] { "hand " + id, "fold" });
            await Logger.LogHand(new[] { "next " + id });

            // Hand reports go to one file per day, named by the date in dd-MM-yyyy form.
            var text = File.ReadAllText(Path.Combine(LogPaths.HandLogDirectory, DateTime.Today.ToString("dd-MM-yyyy") + ".txt"));
            // A report is the banner, the lines as a JSON array, then each line on its own
            // followed by a blank line.
            var first = text.IndexOf("************ Hand Report ***********" + NewLine + "[\"hand " + id + "\",\"fold\"]" + NewLine + NewLine + "hand " + id + NewLine + NewLine + "fold" + NewLine);
            Assert.True(first >= 0);
            // A second report on the same day is appended after the first.
            Assert.True(text.IndexOf("[\"next " + id + "\"]" + NewLine + NewLine + "next " + id) > first);
        }

        [Fact]
        public void ExportToWritesLogFileWithCleanedUserName()
        {
            var id = Guid.NewGuid().ToString();
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), id)).FullName;
            Logger.Warning("export " + id);
            // The entry must be in the log before the export, or the file would not contain it.
            WaitForEntry("export " + id);

            var file = Logger.ExportTo("b o/b!", folder);

            Assert.Equal(folder, file.DirectoryName);
            // "b o/b!" must be reduced to "bob": the space, slash and exclamation mark are
            // removed.
            Assert.StartsWith("Log-bob-", file.Name);
            Assert.Contains("export " + id, File.ReadAllText(file.FullName));
        }

        [Fact]
        public void DalnolinLogExportCreatesFolderAndWritesLogFile()
        {
            var id = Guid.NewGuid().ToString();
            // The "missing" subfolder does not exist yet, so Export has to create it.
            var folder = Path.Combine(Path.GetTempPath(), id, "missing");
            Logger.Warning("export " + id);
            WaitForEntry("export " + id);

            var file = new DalnolinLogExport("bob").Export(folder);

            Assert.Equal(folder, file.DirectoryName);
            Assert.StartsWith("DalnolinLog-bob-", file.Name);
            Assert.EndsWith(".evtx", file.Name);
            Assert.Contains("export " + id, File.ReadAllText(file.FullName));
        }
    }
}

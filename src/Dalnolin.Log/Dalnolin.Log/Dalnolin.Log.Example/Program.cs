/*
 * Runs each public entry point of the logging library once as a demonstration. It sets a version,
 * writes entries at each level, a text-file line and a hand report, exports the event log twice
 * into one folder and prints both file paths, then prints an object dump and a brief stack.
 */
using Dalnolin.Log;
using System;
using System.Diagnostics;
using System.Threading;

namespace Dalnolin.Log.Example
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            // With no argument the folder is the relative path "export", under the current
            // directory.
            var exportFolder = args.Length > 0 ? args[0] : "export";

            Logger.SetVersionNumber("1.0.0");
            Logger.Information("Example started by {0}", Environment.UserName);
            Logger.Warning("Disk space is low: {0} MB left", 120);
            Logger.Error("Could not open the table", new InvalidOperationException("Table is closed"));
            Logger.Crash("Example crash entry");
            Logger.LogToTextFile("Example text log line", EventLogEntryType.Information);
            // LogHand returns a task, and Wait blocks until the hand report is written.
            Logger.LogHand(new[] { "Hand #1: Alice wins", "Hand #2: Bob folds" }).Wait();

            // The write methods run on tasks: give them time to reach the event log before it is exported
            Thread.Sleep(2000);

            Console.WriteLine(new DalnolinLogExport("example").Export(exportFolder).FullName);
            Console.WriteLine(Logger.ExportTo("example", exportFolder).FullName);

            // The nested anonymous object shows how Dump lays out a member that is itself an
            // object.
            Console.WriteLine(new { Name = "Alice", Chips = 1500, Seat = new { Number = 3 } }.Dump());
            Console.WriteLine(new StackTrace().BriefStack());
        }
    }
}

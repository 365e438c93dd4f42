// Stand-in for the Windows event log export (System.Diagnostics.Eventing.Reader), which Mono's System.Core does not hold.
// Compiled into Dalnolin.Log off Windows only. It writes the entries of the named log as plain text, not as .evtx.
using System.IO;

namespace System.Diagnostics.Eventing.Reader
{
    internal enum PathType
    {
        LogName
    }

    internal class EventLogSession
    {
        // Only the query "*" (every entry) is used by the callers
        public void ExportLogAndMessages(string path, PathType pathType, string query, string targetFilePath)
        {
            // The query and pathType are ignored here; the real class filters by query.
            using (var log = new EventLog(path))
            using (var writer = File.CreateText(targetFilePath))
            {
                foreach (EventLogEntry entry in log.Entries)
                {
                    writer.WriteLine("{0:o} {1} {2}", entry.TimeGenerated, entry.EntryType, entry.Source);
                    writer.WriteLine(entry.Message);
                    writer.WriteLine();
                }
            }
        }

        public void Dispose()
        {
        }
    }
}

/*
 * An EventLog bound to the Dalnolin source in the Application log, which registers that source on
 * construction if the machine lacks it.
 */
using System.Diagnostics;

namespace Dalnolin.Log.Models
{
    public class DalnolinEventLog : EventLog
    {
        public DalnolinEventLog()
        {
            Source = "Dalnolin";
            Log = "Application";

            if (!EventLog.SourceExists("Dalnolin"))
            {
                EventLog.CreateEventSource("Dalnolin", "Application");
            }
        }
    }
}

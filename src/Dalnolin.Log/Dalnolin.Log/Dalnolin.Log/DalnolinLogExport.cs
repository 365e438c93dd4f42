/*
 * Copies the whole Application event log, including message text, to a timestamped .evtx file in a
 * chosen folder or on the desktop, creating the folder if needed. The username given to the
 * constructor appears only in the file name. Failures are reported through Logger.Error and then
 * rethrown to the caller.
 */
using Dalnolin.Log.Models;
using System;
using System.Diagnostics.Eventing.Reader;
using System.IO;

namespace Dalnolin.Log
{
    public class DalnolinLogExport
    {
        private readonly string _username;
        private readonly DalnolinEventLog _log;

        public DalnolinLogExport(string username)
        {
            _username = username;
        }

        public DalnolinLogExport()
        {
            _log = new DalnolinEventLog();
        }

        public FileInfo Export(string savePath = null)
        {
            try
            {
                savePath = savePath ?? Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

                var targetDirectory = new DirectoryInfo(savePath);

                if (!targetDirectory.Exists)
                    targetDirectory.Create();

                // hh is a 12-hour clock, so tt adds the AM/PM designator to keep morning and
                // evening exports apart. The time is local, not UTC.
                var filename = string.Format("DalnolinLog-{0}-{1:yyyy-MM-dd_hh-mm-ss-tt}.evtx", _username, DateTime.Now);

                savePath = Path.Combine(savePath, filename);
                var session = new EventLogSession();
                session.ExportLogAndMessages("Application", PathType.LogName, "*", savePath);
                session.Dispose();
                return new FileInfo(savePath);
            }
            catch (Exception ex)
            {
                Logger.Error("Error on DalnolinLogExport.Export\r\n\r\n{0}", ex);
                throw;
            }
        }

    }
}

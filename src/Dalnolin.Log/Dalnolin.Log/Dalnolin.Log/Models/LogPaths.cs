/*
 * Builds the per-user Dalnolin log folder paths under local application data. Each property
 * recomputes its path on every read, and no folder is created here.
 */
using System;
using System.IO;

namespace Dalnolin.Log.Models
{
    public static class LogPaths
    {
        public static string HandLogDirectory
        {
            get
            {
                return Path.Combine(Directory, "DebugHandLogs");
            }
            private set
            {

            }
        }

        public static string PluginsLogDirectory
        {
            get
            {
                return Path.Combine(Directory, "PluginLogs");
            }
            private set
            {

            }
        }

        public static string Directory
        {
            get
            {
                // Because of the trailing separator, GetDirectoryName returns the Dalnolin folder
                // itself, so "...\Local\Dalnolin/" yields "...\Local\Dalnolin".
                return Path.GetDirectoryName(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Dalnolin/"));
            }
            private set
            {

            }
        }
    }
}

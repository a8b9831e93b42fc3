using System;
using System.Collections.Generic;
using System.IO;

namespace ALVORIA.CrmDataProvider.BrimeZa
{
    /// <summary>
    /// The log files written so far, by name, and the one place lines are appended to them
    /// </summary>
    internal class LogFiles
    {
        private Dictionary<string, string> logs = new Dictionary<string, string>();
        private object writeLock = new object();

        /// <summary>
        /// Full path of each log file, keyed by its name; filled at a file's first write against
        /// the current <see cref="Debugger.DebugFolderLocation"/>
        /// </summary>
        public Dictionary<string, string> Logs
        {
            get { return logs; }
        }

        /// <summary>
        /// Appends one line to the named log file, first zipping the file away when it has
        /// reached <see cref="Debugger.MAX_LOGFILE_SIZE"/>
        /// </summary>
        /// <param name="inLogFileName">name of the log file</param>
        /// <param name="inLine">the line to append</param>
        public void Write( string inLogFileName, string inLine )
        {
            lock ( writeLock )
            {
                string path;
                if ( !logs.TryGetValue( inLogFileName, out path ) )
                {
                    path = Path.Combine( Debugger.DebugFolderLocation, inLogFileName );
                    logs.Add( inLogFileName, path );
                }
                FileInfo info = new FileInfo( path );
                if ( info.Exists && info.Length >= Debugger.MAX_LOGFILE_SIZE )
                    Debugger.ZipLogFile( path, true );
                File.AppendAllText( path, inLine + Environment.NewLine );
            }
        }
    }
}

using System;
using System.IO;
using System.IO.Compression;

namespace ALVORIA.CrmDataProvider.BrimeZa
{
    /// <summary>
    /// Rolls a log file into a zip archive beside it
    /// </summary>
    internal static class ZipFunctions
    {
        /// <summary>
        /// Zips the log file into an archive named after it and removes the log
        /// </summary>
        /// <param name="logFileName">full path of the log file</param>
        /// <returns>true when the log was archived and removed</returns>
        internal static bool ZipLogFile( string logFileName )
        {
            return ZipLogFile( logFileName, false );
        }

        /// <summary>
        /// Zips the log file into an archive named after it, with the current date and time
        /// when asked, and removes the log
        /// </summary>
        /// <param name="logFileName">full path of the log file</param>
        /// <param name="addDateToZipFileName">adds _yyyyMMdd_HHmmss to the archive's name</param>
        /// <returns>true when the log was archived and removed; false, with the log left as it
        /// was, when it does not exist or the archive cannot be written</returns>
        internal static bool ZipLogFile( string logFileName, bool addDateToZipFileName )
        {
            if ( !File.Exists( logFileName ) )
                return false;
            string zipFileName = Path.GetFileNameWithoutExtension( logFileName );
            if ( addDateToZipFileName )
                zipFileName += DateTime.Now.ToString( "_yyyyMMdd_HHmmss" );
            string zipPath = Path.Combine( Path.GetDirectoryName( Path.GetFullPath( logFileName ) ), zipFileName + ".zip" );
            try
            {
                File.Delete( zipPath );
                using ( ZipArchive archive = ZipFile.Open( zipPath, ZipArchiveMode.Create ) )
                    archive.CreateEntryFromFile( logFileName, Path.GetFileName( logFileName ) );
            }
            catch ( Exception )
            {
                return false;
            }
            File.Delete( logFileName );
            return true;
        }
    }
}

/*
 * Checks the zip rollover of full log files. One test fills debug.log to the size limit so that
 * the next write rolls it over. The other calls ZipLogFile directly, without a date in the archive
 * name.
 */
using System.IO;
using System.IO.Compression;
using Xunit;

namespace ALVORIA.CrmDataProvider.BrimeZa.Tests
{
    public class RolloverTests : LogFolderTest
    {
        [Fact]
        public void FullLogIsZippedUnderADatedNameBeforeTheNextLine()
        {
            // The size is exactly MAX_LOGFILE_SIZE, and LogFiles.Write zips when the length is at
            // least that, so the StartBlock line triggers the rollover.
            using ( FileStream log = File.Create( Path.Combine( folder, "debug.log" ) ) )
                log.SetLength( Debugger.MAX_LOGFILE_SIZE );

            IDebugger block = Debugger.UserDebugger.StartMemberDebugging( "Roll" );
            // The file is read before StopMemberDebugging, so only the StartBlock line has been
            // written to the new file.
            string[] lines = ReadLog( "debug.log" );
            block.StopMemberDebugging();

            Assert.Contains( "|Roll|", Assert.Single( lines ) );
            string zip = Assert.Single( Directory.GetFiles( folder, "*.zip" ) );
            Assert.Matches( @"debug_\d{8}_\d{6}\.zip$", zip );
            using ( ZipArchive archive = ZipFile.OpenRead( zip ) )
            {
                ZipArchiveEntry entry = Assert.Single( archive.Entries );
                Assert.Equal( "debug.log", entry.FullName );
                Assert.Equal( Debugger.MAX_LOGFILE_SIZE, entry.Length );
            }
        }

        [Fact]
        public void ZipLogFileReplacesAnArchiveAndRefusesAMissingLog()
        {
            string log = Path.Combine( folder, "plain.log" );
            File.WriteAllText( log, "line" );
            // A stale plain.zip exists; ZipLogFile deletes it and writes a new archive in its
            // place.
            File.WriteAllText( Path.Combine( folder, "plain.zip" ), "old archive" );

            Assert.True( Debugger.ZipLogFile( log ) );
            Assert.False( File.Exists( log ) );
            using ( ZipArchive archive = ZipFile.OpenRead( Path.Combine( folder, "plain.zip" ) ) )
                Assert.Equal( "plain.log", Assert.Single( archive.Entries ).FullName );
            // The log was removed by the first call, so a second call finds nothing to zip and
            // returns false.
            Assert.False( Debugger.ZipLogFile( log ) );
        }
    }
}

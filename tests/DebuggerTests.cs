/*
 * Tests of the shared static Debugger through its user, plugin and static debuggers. Each test
 * runs in the empty folder that LogFolderTest sets up, drives one or more blocks, then reads the
 * log files back, often splitting each line on '|' to check single columns. Together they cover
 * nesting and indent, the per-Guid plugin cache, specific and static log file names, moving the
 * log folder, the off switch and the identity string.
 */
using System;
using System.IO;
using Xunit;

namespace ALVORIA.CrmDataProvider.BrimeZa.Tests
{
    public class DebuggerTests : LogFolderTest
    {
        [Fact]
        public void NestedUserBlocksWriteIndentedLinesToDebugLog()
        {
            // The inner block is opened while the outer one is still open, so its lines are
            // expected one indent level deeper.
            IDebugger outer = Debugger.UserDebugger.StartMemberDebugging( "Outer", "starting" );
            outer.Information( "outer info" );
            IDebugger inner = Debugger.UserDebugger.StartMemberDebugging( "Inner" );
            inner.Information( "inner info" );
            inner.StopMemberDebugging();
            outer.StopMemberDebugging();

            // Six lines are expected: StartBlock and Information of the outer block, the same two
            // of the inner block, then the inner and outer EndBlock lines.
            string[][] lines = Array.ConvertAll( ReadLog( "debug.log" ), line => line.Split( '|' ) );
            Assert.Equal( 6, lines.Length );
            // The range 1..4 takes columns 1 to 3: the message type padded with underscores to
            // twelve characters, the method name and the message.
            Assert.Equal( new[] { "StartBlock__", "Outer", "starting" }, lines[0][1..4] );
            Assert.EndsWith( ";" + Environment.CurrentManagedThreadId, lines[0][4] );
            Assert.Equal( "unusedOnnewDebug", lines[0][5] );
            // FindCallingAssembly skips every frame of the library, so the test assembly is named
            // here.
            Assert.Equal( typeof( DebuggerTests ).Assembly.GetName().Name, lines[0][7] );
            Assert.Equal( "~EOL~", lines[0][8] );
            // The message column carries the block's indent, so one nesting level adds two spaces
            // before the text.
            Assert.Equal( new[] { "Information_", "Inner", "  inner info" }, lines[3][1..4] );
            Assert.Equal( "EndBlock____", lines[5][1] );
            // Column 6 identifies the block: the outer block's lines share one value and the inner
            // block's lines another, and the parts before the first '_' differ because each block
            // draws its own Guid.
            Assert.EndsWith( "_Outer", lines[0][6] );
            Assert.All( new[] { 1, 5 }, i => Assert.Equal( lines[0][6], lines[i][6] ) );
            Assert.All( new[] { 3, 4 }, i => Assert.Equal( lines[2][6], lines[i][6] ) );
            Assert.NotEqual( lines[0][6].Split( '_' )[0], lines[2][6].Split( '_' )[0] );
        }

        [Fact]
        public void PluginDebuggersAreKeptPerGuidAndSpecificLogFilesAreWritten()
        {
            Guid instance = Guid.NewGuid();
            Assert.Same( Debugger.PluginDebugger( instance ), Debugger.PluginDebugger( instance ) );
            Assert.NotSame( Debugger.PluginDebugger( instance ), Debugger.PluginDebugger( Guid.NewGuid() ) );

            // A StartBlock and an EndBlock line make two lines, and debug.log is never created, so
            // the specific name replaces the default file.
            Debugger.UserDebuggerWithSpecificLogFile( "import.log" ).StartMemberDebugging( "Import" ).StopMemberDebugging();

            Assert.Equal( 2, ReadLog( "import.log" ).Length );
            Assert.False( File.Exists( Path.Combine( folder, "debug.log" ) ) );
        }

        [Fact]
        public void StaticDebuggerWritesItsOwnLogFile()
        {
            Debugger.StaticDebugger.Information( "static text" );
            Assert.Contains( "|Information_|StaticDebugging|static text|", ReadLog( "staticlog.log" )[0] );

            // Later static lines go to the new file only, and the finally block restores the
            // default name because later tests share the static Debugger.
            Debugger.StaticDebugFileName = "renamed.log";
            try
            {
                Debugger.StaticDebugger.Information( "renamed text" );
                Assert.Contains( "|renamed text|", Assert.Single( ReadLog( "renamed.log" ) ) );
            }
            finally
            {
                Debugger.StaticDebugFileName = "staticlog.log";
            }
        }

        [Fact]
        public void MissingNestedFolderIsCreatedAndTakesLaterLines()
        {
            string nested = Path.Combine( folder, "one", "two" );

            // The new folder is two levels deep and does not exist yet.
            Debugger.DebugFolderLocation = nested;
            Debugger.UserDebugger.StartMemberDebugging( "After" ).StopMemberDebugging();

            // The note about the folder change and the CreateDirectoryTree line land in the old
            // folder, while the later block is written to the new one.
            Assert.Contains( "|Set DebugFolderLocation to " + nested + "|", ReadLog( "staticlog.log" )[0] );
            Assert.Contains( "|CreateDirectoryTree|", ReadLog( "debug.log" )[0] );
            string[] moved = File.ReadAllLines( Path.Combine( nested, "debug.log" ) );
            Assert.Equal( 2, moved.Length );
            Assert.Contains( "|After|", moved[0] );
        }

        [Fact]
        public void NothingIsWrittenOrRaisedWhileDebuggingIsOff()
        {
            int collected = 0;
            Debugger.WriteLogObject collector = line => collected++;
            Debugger.OnLogObjectCollectorEvent += collector;
            Debugger.Debugtarget = Debugger.eDebugTarget.eFile | Debugger.eDebugTarget.eObjectEvent;
            // Debugging was switched on by the base constructor; turning it off makes
            // TaggedDebugger.Write return before any target is reached.
            Debugger.DebuggingIsActive = false;
            try
            {
                IDebugger block = Debugger.UserDebugger.StartMemberDebugging( "Off", "text" );
                block.Information( "text" );
                block.StopMemberDebugging();
                Debugger.StaticDebugger.Information( "text" );
            }
            finally
            {
                Debugger.OnLogObjectCollectorEvent -= collector;
            }

            // Not even staticlog.log may appear, and the collector must never be called.
            Assert.Empty( Directory.GetFiles( folder ) );
            Assert.Equal( 0, collected );
        }

        [Fact]
        public void IdentityIsDomainAndUserAndPrefixedPerDebugger()
        {
            Assert.Equal( Environment.UserDomainName + "_" + Environment.UserName, Debugger.Identity );

            UserDebug user = Debugger.UserDebuggerWithSpecificLogFile( "identity.log" );
            // The debugger's Identity is expected to be this prefix, the global identity, '_' and
            // the log file name.
            user.IdentityPrefix = "web:";

            Assert.Equal( "web:" + Debugger.Identity + "_identity.log", user.Identity );
        }
    }
}

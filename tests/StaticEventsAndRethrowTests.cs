/*
 * Checks the static debugger's events and how CreateDirectoryTree reports failures. Static line
 * and object handlers must each fire once per static line. A directory that cannot be created must
 * be rethrown while ThrowOnException is on, and logged to debug.log when it is off.
 */
using System;
using System.IO;
using Xunit;

namespace ALVORIA.CrmDataProvider.BrimeZa.Tests
{
    public class StaticEventsAndRethrowTests : LogFolderTest
    {
        [Fact]
        public void StaticLineRaisesStaticEventsOnceHoweverOftenTheDebuggerIsRead()
        {
            int lines = 0;
            int objects = 0;
            Debugger.WriteLogLine lineHandler = ( ref string msg ) => lines++;
            Debugger.WriteLogObject objectHandler = msg => objects++;
            Debugger.OnStaticWriteLogLine += lineHandler;
            Debugger.OnStaticWriteLogObject += objectHandler;
            Debugger.Debugtarget = Debugger.eDebugTarget.eEvent | Debugger.eDebugTarget.eObjectEvent;
            try
            {
                // Reading StaticDebugger twice returns the same object, and the single line must
                // still reach each handler only once.
                Assert.Same( Debugger.StaticDebugger, Debugger.StaticDebugger );
                Debugger.StaticDebugger.Information( "once" );
            }
            finally
            {
                Debugger.OnStaticWriteLogLine -= lineHandler;
                Debugger.OnStaticWriteLogObject -= objectHandler;
            }

            Assert.Equal( 1, lines );
            Assert.Equal( 1, objects );
        }

        [Fact]
        public void CreateDirectoryTreeRethrowsWithTheOriginalStackOrLogsTheError()
        {
            string file = Path.Combine( folder, "file.txt" );
            File.WriteAllText( file, "" );
            // A path below an existing file cannot be created as a folder, so creating it raises
            // an IOException.
            string blocked = Path.Combine( file, "sub" );

            // ThrowOnException is on from the base constructor, so the exception must escape with
            // its stack still in Directory.CreateDirectory and also be kept as LastException.
            Exception thrown = Assert.ThrowsAny<IOException>( () => Debugger.CreateDirectoryTree( blocked ) );
            Assert.Contains( "System.IO.Directory.CreateDirectory", thrown.StackTrace );
            Assert.Same( thrown, Debugger.UserDebugger.LastException );

            // With rethrowing off, the error goes to debug.log as an Error line followed by an
            // "ExceptionHandling returning" line.
            Debugger.ThrowOnException = false;
            Debugger.CreateDirectoryTree( blocked );

            Exception logged = Debugger.UserDebugger.LastException;
            Assert.IsAssignableFrom<IOException>( logged );
            string log = File.ReadAllText( Path.Combine( folder, "debug.log" ) );
            Assert.Contains( "|Error_______|CreateDirectoryTree|" + logged.GetType().Name + ": " + logged.Message + "|", log );
            Assert.Contains( "|ExceptionHandling returning|", log );
        }
    }
}

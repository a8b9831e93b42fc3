/*
 * Checks which outputs each target sends lines to. WriteBlock writes a three-line block from a
 * fresh plugin debugger while capturing every channel: the debugger's line and object events, the
 * static collector event and a Trace listener writing into a StringWriter. Afterwards it removes
 * the listener and the collector, because both are shared statics.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ALVORIA.CrmDataProvider.BrimeZa.Tests
{
    public class OutputTargetTests : LogFolderTest
    {
        private List<string> raisedLines = new List<string>();
        private List<DebugLine> raisedObjects = new List<DebugLine>();
        private List<DebugLine> collectedObjects = new List<DebugLine>();
        private StringWriter trace = new StringWriter();

        private void WriteBlock()
        {
            UserDebug user = Debugger.PluginDebugger( Guid.NewGuid() );
            // The delegate takes the string by ref, so the text with "#handled" appended is what
            // TaggedDebugger.Write passes to Trace.
            user.OnWriteLogLine += ( ref string msg ) => { raisedLines.Add( msg ); msg += "#handled"; };
            user.OnWriteLogObject += raisedObjects.Add;
            Debugger.WriteLogObject collector = collectedObjects.Add;
            Debugger.OnLogObjectCollectorEvent += collector;
            TextWriterTraceListener listener = new TextWriterTraceListener( trace );
            Trace.Listeners.Add( listener );
            try
            {
                IDebugger block = user.StartMemberDebugging( "Events" );
                block.Information( "hello" );
                block.StopMemberDebugging();
            }
            finally
            {
                Trace.Listeners.Remove( listener );
                Debugger.OnLogObjectCollectorEvent -= collector;
            }
        }

        [Fact]
        public void EventTargetsRaiseEachLineOnceAndTraceTheHandledText()
        {
            Debugger.Debugtarget = Debugger.eDebugTarget.eEvent | Debugger.eDebugTarget.eObjectEvent;

            WriteBlock();

            Assert.Equal( 3, raisedLines.Count );
            Assert.Contains( "|hello|", raisedLines[1] );
            // The trace must hold each raised line exactly once, each with the suffix the handler
            // added.
            Assert.Equal( raisedLines.ConvertAll( line => line + "#handled" ), trace.ToString().Split( Environment.NewLine, StringSplitOptions.RemoveEmptyEntries ) );
            Assert.Equal( raisedLines, raisedObjects.ConvertAll( line => line.ToString() ) );
            Assert.Equal( raisedObjects, collectedObjects );
            // The file target is off, so no log file may exist.
            Assert.Empty( Directory.GetFiles( folder ) );
        }

        [Fact]
        public void FileTargetAloneRaisesNoEvent()
        {
            // The base constructor leaves only eFile set, so the handlers must stay silent.
            WriteBlock();

            Assert.Empty( raisedLines );
            Assert.Empty( raisedObjects );
            Assert.Empty( collectedObjects );
            Assert.Empty( trace.ToString() );
            Assert.Equal( 3, ReadLog( "debug.log" ).Length );
        }
    }
}

/*
 * Tests of exception logging and of LastException. A recursive helper throws from a known depth,
 * so the number of stack frames is predictable. LogTypesAndMessages joins each line's type column
 * with its trimmed message, which keeps the checks short. A serialization round trip checks that a
 * copied debugger can still store exceptions.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Xunit;

namespace ALVORIA.CrmDataProvider.BrimeZa.Tests
{
    public class ErrorTests : LogFolderTest
    {
        /// <summary>
        /// A depth of 3 recurses down to 0, so the caught trace holds four ThrowFrom frames and one
        /// Caught frame: five in all.
        /// </summary>
        private static void ThrowFrom( int depth )
        {
            if ( depth == 0 )
                throw new InvalidOperationException( "deep failure" );
            ThrowFrom( depth - 1 );
        }

        private static Exception Caught()
        {
            try
            {
                ThrowFrom( 3 );
            }
            catch ( Exception e )
            {
                return e;
            }
            return null;
        }

        private string[] LogTypesAndMessages()
        {
            // Trimming drops the block indent from the message column.
            return Array.ConvertAll( ReadLog( "debug.log" ), line => line.Split( '|' )[1] + line.Split( '|' )[3].Trim() );
        }

        [Fact]
        public void ErrorsLogTheirStackTraceCutAtTheDepth()
        {
            // StackTraceLogDepth is 2 here, so Error gives one line and two frames. The
            // never-thrown exception has no stack trace, so InnerError gives one line. With
            // StartBlock and EndBlock that makes 1 + 3 + 1 + 1 = 6.
            IDebugger block = Debugger.UserDebugger.StartMemberDebugging( "Errors" );
            block.Error( Caught() );
            block.InnerError( new ArgumentException( "never thrown" ) );
            block.StopMemberDebugging();

            string[] lines = LogTypesAndMessages();
            Assert.Equal( 6, lines.Length );
            Assert.Equal( "Error_______InvalidOperationException: deep failure", lines[1] );
            // The first frame logged is the innermost ThrowFrom, where the exception was thrown.
            Assert.StartsWith( "StackTrace__at " + typeof( ErrorTests ).FullName + ".ThrowFrom(", lines[2] );
            Assert.StartsWith( "StackTrace__at ", lines[3] );
            Assert.Equal( "InnerError__ArgumentException: never thrown", lines[4] );
            Assert.StartsWith( "EndBlock____", lines[5] );
        }

        [Fact]
        public void FullStackTraceLogsEveryFrame()
        {
            // With FullStackTrace the depth limit is ignored and all five frames are written.
            // Indexes 2 to 6 hold them, so lines[6] is the outermost frame, Caught.
            Debugger.FullStackTrace = true;
            IDebugger block = Debugger.UserDebugger.StartMemberDebugging( "Errors" );
            block.InnerError( Caught() );
            block.StopMemberDebugging();

            string[] lines = LogTypesAndMessages();
            Assert.Equal( "InnerError__InvalidOperationException: deep failure", lines[1] );
            Assert.Equal( 5, Array.FindAll( lines, line => line.StartsWith( "StackTrace__at " ) ).Length );
            Assert.Contains( ".Caught()", lines[6] );
        }

        [Fact]
        public void LastExceptionReturnsStoredExceptionsNewestFirst()
        {
            Exception first = new Exception( "first" );
            Exception second = new Exception( "second" );
            IDebugger block = Debugger.UserDebugger.StartMemberDebugging( "Store" );
            // The second value stored must come back on the first read and the first value on the
            // next, so stored exceptions are read newest first.
            block.LastException = first;
            block.LastException = second;
            block.StopMemberDebugging();

            Assert.Same( second, Debugger.UserDebugger.LastException );
            Assert.Same( first, Debugger.UserDebugger.LastException );
        }

        [Fact]
        public void LastExceptionWorksOnADeserializedDebugger()
        {
            // The round trip through DataContractSerializer gives a separate UserDebug whose
            // storage must still work. Its second read is expected to find nothing left.
            DataContractSerializer serializer = new DataContractSerializer( typeof( UserDebug ) );
            MemoryStream stream = new MemoryStream();
            serializer.WriteObject( stream, Debugger.UserDebugger );
            stream.Position = 0;
            UserDebug copy = (UserDebug) serializer.ReadObject( stream );

            Exception stored = new Exception( "stored" );
            copy.LastException = stored;
            Assert.Same( stored, copy.LastException );
            Assert.Null( copy.LastException );
        }
    }
}

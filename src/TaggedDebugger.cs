using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace ALVORIA.CrmDataProvider.BrimeZa
{
    /// <summary>
    /// One block of a <see cref="UserDebug"/>: every line it writes shares the block's indent,
    /// method name, instance id and calling assembly, and goes to the targets set in
    /// <see cref="Debugger.Debugtarget"/>.
    /// </summary>
    internal class TaggedDebugger : IDebugger, IStaticDebugger
    {
        public event Debugger.WriteLogLine OnWriteLogLine;
        public event Debugger.WriteLogObject OnWriteLogObject;

        private UserDebug user;
        private string indent;
        private string instanceID;
        private string callingAssembly;
        private string methodName = null;

        /// <summary>
        /// Creates a block for the user at the given indent level
        /// </summary>
        /// <param name="inUser">the debugger whose file and exceptions the block uses</param>
        /// <param name="inIndentLevel">nesting depth; each level indents by two spaces</param>
        public TaggedDebugger( UserDebug inUser, int inIndentLevel )
        {
            user = inUser;
            indent = new string( ' ', 2 * inIndentLevel );
            instanceID = Guid.NewGuid().ToString();
            callingAssembly = FindCallingAssembly();
        }

        /// <summary>
        /// Name written in the MethodName column of every line
        /// </summary>
        public string MethodName
        {
            get { return methodName; }
            set { methodName = value; }
        }

        /// <summary>
        /// The last exception stored by the owning <see cref="UserDebug"/>
        /// </summary>
        public Exception LastException
        {
            get { return user.LastException; }
            set { user.LastException = value; }
        }

        /// <summary>
        /// Opens the block for the member and writes its StartBlock line
        /// </summary>
        /// <param name="inMemberName">name of the member the block traces</param>
        /// <param name="inMessage">text of the StartBlock line, may be null</param>
        public void StartMemberDebugging( string inMemberName, string inMessage )
        {
            MethodName = inMemberName;
            Write( Debugger.eMsgType.StartBlock, inMessage ?? string.Empty );
        }

        /// <summary>
        /// Writes an Information line
        /// </summary>
        /// <param name="inMessage">text of the line</param>
        public void Information( string inMessage )
        {
            Write( Debugger.eMsgType.Information, inMessage );
        }

        /// <summary>
        /// Writes an Error line for the exception, followed by its stack trace
        /// </summary>
        /// <param name="e">the exception to log</param>
        public void Error( Exception e )
        {
            WriteException( Debugger.eMsgType.Error, e );
        }

        /// <summary>
        /// Writes an InnerError line for the exception, followed by its stack trace
        /// </summary>
        /// <param name="e">the inner exception to log</param>
        public void InnerError( Exception e )
        {
            WriteException( Debugger.eMsgType.InnerError, e );
        }

        /// <summary>
        /// Writes the EndBlock line and gives the indent level back to the user
        /// </summary>
        public void StopMemberDebugging()
        {
            Write( Debugger.eMsgType.EndBlock, string.Empty );
            Interlocked.Decrement( ref user.indentLevel );
        }

        private void WriteException( Debugger.eMsgType inType, Exception e )
        {
            Write( inType, e.GetType().Name + ": " + e.Message );
            if ( e.StackTrace == null )
                return;
            string[] frames = e.StackTrace.Split( new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries );
            int depth = Debugger.FullStackTrace ? frames.Length : Math.Min( Debugger.StackTraceLogDepth, frames.Length );
            for ( int i = 0; i < depth; i++ )
                Write( Debugger.eMsgType.StackTrace, frames[i].Trim() );
        }

        private void Write( Debugger.eMsgType inType, string inMessage )
        {
            if ( !Debugger.DebuggingIsActive )
                return;
            DebugLine line = DebugLine.New( inType, indent, instanceID, MethodName, callingAssembly );
            line.Message = inMessage;

            if ( ( Debugger.Debugtarget & Debugger.eDebugTarget.eFile ) != 0 )
                Debugger.LogFiles.Write( user.DebugFileName, line.ToString() );
            if ( ( Debugger.Debugtarget & Debugger.eDebugTarget.eEvent ) != 0 )
            {
                string msg = line.ToString();
                if ( OnWriteLogLine != null )
                    OnWriteLogLine( ref msg );
                Trace.WriteLine( msg );
            }
            if ( ( Debugger.Debugtarget & Debugger.eDebugTarget.eObjectEvent ) != 0 )
            {
                if ( OnWriteLogObject != null )
                    OnWriteLogObject( line );
                Debugger.Debugger_OnLogObjectCollectorEvent( line );
            }
        }

        /// <summary>
        /// Name of the first assembly on the call stack that is not this library
        /// </summary>
        private static string FindCallingAssembly()
        {
            Assembly own = typeof( TaggedDebugger ).Assembly;
            foreach ( StackFrame frame in new StackTrace().GetFrames() )
            {
                MethodBase method = frame.GetMethod();
                if ( method != null && method.DeclaringType != null && method.DeclaringType.Assembly != own )
                    return method.DeclaringType.Assembly.GetName().Name;
            }
            return own.GetName().Name;
        }
    }
}

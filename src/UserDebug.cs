/*
 * Keeps one identity's logging context: the log file name, an identity string built at
 * construction, an indent counter and a stack of caught exceptions. StartMemberDebugging opens a
 * TaggedDebugger at the current indent level and relays that debugger's line and object events
 * through this instance's own events. Both constructors are internal; Debugger creates instances
 * for its registry and for the static log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Threading;

namespace ALVORIA.CrmDataProvider.BrimeZa
{
    [Serializable]
    public class UserDebug
    {
        public event Debugger.WriteLogLine OnWriteLogLine;
        public event Debugger.WriteLogObject OnWriteLogObject;

        static UserDebug() 
        {
        }

        /// <summary>
        /// The exception stack is not serialised; deserialisation starts a new, empty one.
        /// </summary>
        [NonSerialized]
        Stack<Exception> exceptionStack = new Stack<Exception>();

        [OnDeserialized]
        private void OnDeserialized( StreamingContext context )
        {
            // Field initializers do not run during deserialization, so without this the stack
            // would be null and LastException would throw.
            exceptionStack = new Stack<Exception>();
        }

        public Exception LastException
        {
            get
            {
                // Reading pops the stack. Each read returns the most recently assigned exception
                // and removes it, so a second read returns the one before it, or null.
                if ( exceptionStack.Count > 0 )
                    return exceptionStack.Pop();
                else
                    return null;
            }
            set
            {
                exceptionStack.Push(value);
            }
        }

        private string debugFileLocation = null;
        private string identity = null;
        private string identityPrefix = null;
        private string debugFileName = null;

        public string Identity
        {
            // Example: prefix "" and an identity built as "DOMAIN_user_debug.log" return that
            // string unchanged.
            get { return identityPrefix + identity; }
        }

        public string IdentityPrefix
        {
            get { return identityPrefix; }
            set { identityPrefix = value; }
        }

        public string DebugFileName
        {
            get { return debugFileName; }
            set { debugFileName = value; }
        }

        /// <summary>
        /// Kept per UserDebug instance and changed with Interlocked, so other users' blocks don't
        /// shift it and threads racing on it lose no level.
        /// </summary>
        internal int indentLevel = 0;

        internal UserDebug() 
            : this("")
        {
        }

        internal UserDebug( string inLogFileName )
        {
            debugFileLocation = Debugger.DebugFolderLocation;

            identity = Guid.Empty.ToString();
            identityPrefix = "";

            debugFileName = "debug.log";
            // A null or empty name keeps "debug.log"; the parameterless constructor relies on this
            // by passing "".
            if ( !string.IsNullOrEmpty( inLogFileName ) )
                debugFileName = inLogFileName;

            // Fixed at construction. UserIdentity, by contrast, recomputes Debugger.Identity on
            // every read.
            identity = Debugger.Identity + "_" + DebugFileName;
        }

        internal int UserIndentLevel
        {
            get { return indentLevel; }
            set{ indentLevel = value; }
        }

        public IDebugger StartMemberDebugging( String inMemberName )
        {
            return StartMemberDebugging( inMemberName, null );
        }

        public IDebugger StartMemberDebugging( String inMemberName, String inMessage )
        {
            // Increment returns the new value, so subtracting one gives the new debugger the level
            // from before this call. The first block gets 0 and leaves indentLevel at 1.
            TaggedDebugger td = new TaggedDebugger( this, Interlocked.Increment( ref indentLevel ) - 1 );
            // Handlers are attached before the start call, so any line it raises through these
            // events already reaches this instance's subscribers.
            td.OnWriteLogLine += new Debugger.WriteLogLine( td_OnWriteLogLine );
            td.OnWriteLogObject += new Debugger.WriteLogObject( td_OnWriteLogObject );
            td.StartMemberDebugging( inMemberName, inMessage );
            return td;
        }

        void td_OnWriteLogObject( DebugLine msg )
        {
            if ( OnWriteLogObject != null )
                OnWriteLogObject( msg );
        }

        void td_OnWriteLogLine( ref string msg )
        {
            if ( OnWriteLogLine != null )
                OnWriteLogLine( ref msg );
        }

        public string UserIdentity
        {
            get { return Debugger.Identity; }
        }
    }
}

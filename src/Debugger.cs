/*
 * Holds the process-wide logging settings and a registry of per-identity UserDebug instances.
 * Identity derives a key from the current web request's user, found through reflection on
 * System.Web, or else from the environment's domain and user name, with fixed fallback labels.
 * UserDebugger, PluginDebugger and UserDebuggerWithSpecificLogFile use that key, plus an optional
 * suffix, to fetch or create the matching UserDebug. StaticDebugger is a lazily built
 * TaggedDebugger over a fixed static log, and its events are relayed to this class's static
 * events. The registry, lazy creation, identity lookup and directory creation all run under one
 * shared lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
  
namespace ALVORIA.CrmDataProvider.BrimeZa
{
    /// <summary>
    /// Static Property that overviews the whole logging system. 
    /// - Guid -> born out of the different ways on how to resolve "Identity" on  calling Assembly - switching on/off for providing 
    /// different debugging outputs
    /// </summary>
    public static class Debugger
    {
        /// <summary>
        /// Gives the option to the systemDevelopers to decice where the output should be 
        /// located eiter Trace(eEvent) or File(eFile) or eFile | eEvent (see below) for usage of both )
        /// </summary>
        [Flags]
        public enum eDebugTarget 
        {
        	/// <summary>
        	/// Each value is a single bit, so targets can be combined; the default set in the
        	/// static constructor, eEvent | eFile, is 0x03.
        	/// </summary>
        	eEvent = 0x01,
        	eFile = 0x02,
            eObjectEvent = 0x04
        }

        /// <summary>
        /// Message types - values are kept as they are so that the messagetype column of other legacy
        /// projects isnt affected
        /// </summary>
        public enum eMsgType
    	{
    		Information = 0,
    		Error = 1,
            InnerError=2,
    		StartBlock = 3,
    		EndBlock = 4,
    		StackTrace = 5,
    		Exception = 6,
            LegacyDebug=7,
            Static=8
    	}

        /// <summary>
        /// The message is passed by ref, so each handler in the invocation list sees, and can
        /// replace, the text left by the one before it.
        /// </summary>
        public delegate void WriteLogLine(ref string msg);
        public static event WriteLogLine OnStaticWriteLogLine;
        public delegate void WriteLogObject(DebugLine msg);
        public static event WriteLogObject OnStaticWriteLogObject;
        /// <summary>
        /// Raised in this class only through Debugger_OnLogObjectCollectorEvent, which lets other
        /// code forward DebugLine objects to the handlers subscribed here.
        /// </summary>
        public static event WriteLogObject OnLogObjectCollectorEvent;

        public static eDebugTarget Debugtarget { get; set; }

        internal const int MAX_LOGFILE_SIZE = 10485760; //10MB

        public static int StackTraceLogDepth { get; set; }

        internal static LogFiles LogFiles { get { return logFiles; } set { logFiles = value; } }

        /// <summary>
        /// Defaults to true. CreateDirectoryTree rethrows a caught exception only while this is
        /// true; otherwise it logs and returns normally.
        /// </summary>
        public static bool ThrowOnException { get { return throwOnException; } set { throwOnException = value; } }

        public static bool FullStackTrace { get { return fullStackTrace; } set { fullStackTrace = value; } }

        /// <summary>
        /// Static Property for setting the path of the debugfile - file itself is read from the
        /// identity from the calling Assembly
        /// </summary>
        /// <seealso cref="Identity"/>
        public static string DebugFolderLocation
        {
            get { return debugFolderLocation; }
            set
            {
                if ( DebuggingIsActive )
                    StaticDebugger.Information( "Set DebugFolderLocation to " + value );
                if ( !Directory.Exists( value ) )
                {
                    if ( DebuggingIsActive )
                        StaticDebugger.Information( "Create DebugFolderLocation, folder doesnt exist" );
                    // If creation fails while ThrowOnException is true, the exception leaves the
                    // setter and the old location stays. If it is false, the new path is stored
                    // anyway.
                    CreateDirectoryTree( value );
                }
                // LogFiles.Logs is cleared only when the path actually changes, so assigning the
                // same folder again keeps it.
                if ( debugFolderLocation != value )
                    LogFiles.Logs.Clear();
                debugFolderLocation = value;
            }
        }

        /// <summary>
        /// Creates the whole directory tree
        /// </summary>
        /// <param name="inPath"></param>
        [MethodName( "CreateDirectoryTree" )]
        public static void CreateDirectoryTree( String inPath )
        {
            // UserDebugger takes this same lock from inside this block. A C# lock is reentrant for
            // the thread that owns it, so this does not deadlock.
            lock ( threadLock )
            {
                IDebugger msgBlock = null;
                if ( DebuggingIsActive )
                    msgBlock = UserDebugger.StartMemberDebugging( "CreateDirectoryTree", null );
                try
                {
                    // (re)set state
                    String[] folderNames = inPath.Substring( inPath.IndexOf( "\\" ) + 1 ).Split( new string[] { @"\" }, StringSplitOptions.RemoveEmptyEntries );
                    // Example: "C:\logs\app" gives fullPath "C:\" and the folders logs and app. A
                    // path with no backslash makes IndexOf return -1, so fullPath is empty and the
                    // whole path is the only folder.
                    String fullPath = inPath.Substring( 0, inPath.IndexOf( "\\" ) + 1 );

                    if ( inPath.StartsWith( @"\\" ) ) // skip the first '\' from the UNC 
                    {
                        // For "\\srv\share\logs" the search starts at index 2 and finds the
                        // backslash after the server name at index 5. That makes fullPath "\\srv\"
                        // and the folders share and logs.
                        folderNames = inPath.Substring( inPath.IndexOf( "\\", 2 ) + 1 ).Split( new string[] { @"\" }, StringSplitOptions.RemoveEmptyEntries );
                        fullPath = inPath.Substring( 0, inPath.IndexOf( "\\", 2 ) + 1 );
                    }

                    // Each level is combined and created only if it is missing, so existing parts
                    // of the tree are left alone.
                    foreach ( string folderName in folderNames )
                    {
                        fullPath = Path.Combine( fullPath, folderName );
                        if ( !Directory.Exists( fullPath ) )
                            Directory.CreateDirectory( fullPath );
                    }

                    if ( DebuggingIsActive && msgBlock != null )
                        msgBlock.Information( "finished" );
                }
                catch ( Exception e )
                {
                    // Logs the exception, then each nested inner exception in turn, and assigns
                    // the outer one to the block's LastException.
                    if ( DebuggingIsActive && msgBlock != null )
                    {
                        msgBlock.Error( e );
                        for ( Exception inner = e.InnerException; inner != null; inner = inner.InnerException )
                            msgBlock.InnerError( inner );
                        msgBlock.LastException = e;
                    }
                    // "throw;" keeps the stack trace from where the exception was thrown.
                    if ( ThrowOnException )
                        throw;
                    // Reached only when ThrowOnException is false; the method then returns
                    // normally, and the tree may be incomplete.
                    if ( DebuggingIsActive && msgBlock != null )
                        msgBlock.Information( "ExceptionHandling returning" );
                }
                finally
                {
                    // Runs on success, on a swallowed exception and on a rethrow, so a member
                    // block that was started is always stopped.
                    if ( DebuggingIsActive && msgBlock != null )
                        msgBlock.StopMemberDebugging();
                }
            }
        }

        // give us a blank guid to compare with
        private static string blankID = Guid.Empty.ToString();
        /// <summary>
        /// Keyed by identity strings. UserDebugger, PluginDebugger and
        /// UserDebuggerWithSpecificLogFile add to it under threadLock, and nothing in this class
        /// removes entries.
        /// </summary>
        internal static Dictionary<string, UserDebug> knownDebugger = new Dictionary<string, UserDebug>();
        /// <summary>
        /// One lock guards the registry, the lazy static debugger, Identity's cached assembly and
        /// CreateDirectoryTree.
        /// </summary>
        private static object threadLock = new object();
        private static bool debugMode = false;
        private static bool throwOnException = true;
        private static bool fullStackTrace = false;
        internal static UserDebug staticUser = new UserDebug( "staticlog.log" );
        internal static TaggedDebugger staticDebug = null;
        /// <summary>
        /// Cached after the first successful load; while it stays null, each Identity call tries
        /// the load again.
        /// </summary>
        internal static Assembly systemWebAssembly = null;

        private static LogFiles logFiles = new LogFiles();
        public static string StaticDebugFileName { get { return staticUser.DebugFileName; } set { staticUser.DebugFileName = value; } }

        static Debugger()
        {
            Debugger.StackTraceLogDepth = 2;
            Debugger.Debugtarget = eDebugTarget.eEvent | eDebugTarget.eFile;

            try
            {
                // If the assembly location cannot be read, the exception is swallowed and the
                // folder location stays null.
                debugFolderLocation = Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location );
            }
            catch ( Exception )
            {
            }
        }

        public static void Debugger_OnLogObjectCollectorEvent( DebugLine msg )
        {
            // The null test skips raising the event when no handler is subscribed.
            if ( OnLogObjectCollectorEvent != null )
                OnLogObjectCollectorEvent( msg );
        }

        public static IStaticDebugger StaticDebugger
        {
            get
            {
                lock ( threadLock )
                {
                    // Built once, on first access under the lock, with indent level 0. Every
                    // caller therefore shares one static debugger whose events feed
                    // OnStaticWriteLogLine and OnStaticWriteLogObject.
                    if ( staticDebug == null )
                    {
                        staticDebug = new TaggedDebugger( staticUser, 0 );
                        staticDebug.MethodName = "StaticDebugging";
                        staticDebug.OnWriteLogLine += new WriteLogLine( staticDebug_OnWriteLogLine );
                        staticDebug.OnWriteLogObject += new WriteLogObject( staticDebug_OnWriteLogObject );
                    }
                    return staticDebug;
                }
            }
        }

        private static void staticDebug_OnWriteLogObject( DebugLine msg )
        {
            if ( OnStaticWriteLogObject != null )
                OnStaticWriteLogObject( msg );
        }

        private static void staticDebug_OnWriteLogLine( ref string msg )
        {
            if ( OnStaticWriteLogLine != null )
                OnStaticWriteLogLine( ref msg );
        }

        private static PropertyInfo userDomainProperty = null;
        private static PropertyInfo userNameProperty = null;

        public static PropertyInfo UserDomainProperty
        {
            get 
            {
                // Looked up once by reflection and cached. If the lookup returned null, Identity's
                // GetValue call would throw and fall through to its next fallback.
                if ( userDomainProperty == null )
                    userDomainProperty = typeof( System.Environment ).GetProperty( "UserDomainName", BindingFlags.Static | BindingFlags.Public );
                return userDomainProperty;
            }
        }

        public static PropertyInfo UserNameProperty
        {
            get
            {
                // Cached the same way as UserDomainProperty.
                if ( userNameProperty == null )
                    userNameProperty = typeof( System.Environment ).GetProperty( "UserName", BindingFlags.Static | BindingFlags.Public );
                return userNameProperty;
            }
        }

        public static string Identity
        {
            get
            {
                lock ( threadLock )
                {
                    try
                    {
                        System.Security.Principal.IPrincipal user = null;
                        string userSID = string.Empty;
                        try
                        {
                            // A failed load is ignored here. GetType on the null assembly below
                            // then throws, the exception is caught, and user stays null.
                            if ( systemWebAssembly == null )
                                systemWebAssembly = Assembly.Load( "System.Web, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a" );
                        }
                        catch 
                        {
                        }

                        try
                        {
                            // Reads HttpContext.Current and its User through reflection; outside a
                            // web request Current is null and user stays null.
                            Type httpContext = systemWebAssembly.GetType( "System.Web.HttpContext", false );
                            if ( httpContext != null )
                            {
                                PropertyInfo info = httpContext.GetProperty( "Current", BindingFlags.Static | BindingFlags.Public );
                                object value = info.GetValue( null, null );
                                if ( value != null )
                                {
                                    info = httpContext.GetProperty( "User", BindingFlags.Instance | BindingFlags.Public );
                                    user = (System.Security.Principal.IPrincipal) info.GetValue( value, null );
                                }
                            }
                        }
                        catch
                        {
                        }
                        if ( user != null )
                            userSID = user.Identity.Name.Replace( "\\", "_" );
                        else
                        {
                            try
                            {
                                // Joins domain and user name with '_'. If either lookup or read
                                // throws, the user name alone is tried, then one of two fixed
                                // labels chosen by whether a named type exists in the executing
                                // assembly.
                                userSID = UserDomainProperty.GetValue( null, null ).ToString() + "_" + UserNameProperty.GetValue( null, null );
                            }
                            catch
                            {
                                try
                                {
                                    userSID = UserNameProperty.GetValue( null, null ).ToString();
                                }
                                catch
                                {
                                    try
                                    {
                                        Type delegateType = Assembly.GetExecutingAssembly().GetType( "ALVORIA.SilverlightDataProvider.CrmSoapService.DelegateStack" );
                                        if ( delegateType != null )
                                            userSID = "SilverLight";
                                        else
                                            userSID = "Plugin";
                                    }
                                    catch
                                    {
                                        userSID = "Plugin";
                                    }
                                }
                            }
                        }
                        return userSID;
                    }
                    catch
                    {
                        // Any failure not caught by the inner fallbacks gives this fixed key, so
                        // every such caller shares one registry entry.
                        return "IdentityUnknown";
                    }
                }
            }
        }

        /// <summary>
        /// Static property which returns the debugger of the current identity (see <see cref="Identity"/>),
        /// creating it on first use
        /// </summary>
        public static UserDebug UserDebugger
        {
            get
            {
                lock ( threadLock )
                {
                    // Identity is recomputed on every call. The first call for a key creates a
                    // UserDebug with the default "debug.log" file name.
                    string userSID = Identity;
                    if ( !knownDebugger.ContainsKey( userSID ) )
                    {
                        knownDebugger.Add( userSID, new UserDebug() );
                    }
                    return knownDebugger[userSID];
                }
            }
        }

        public static UserDebug PluginDebugger(Guid inInstanceDelimiter)
        {
            lock (threadLock)
            {
                // Example: identity "DOMAIN_user" and a Guid give "DOMAIN_user_" followed by the
                // Guid's string. Each Guid thus gets its own instance with its own indent level
                // and exception stack, although that instance is built with the default file name.
                string userSID = Identity + "_" + inInstanceDelimiter.ToString();
                if (!knownDebugger.ContainsKey(userSID))
                {
                    knownDebugger.Add(userSID, new UserDebug());
                }
                return knownDebugger[userSID];
            }
        }

        public static UserDebug UserDebuggerWithSpecificLogFile( string logFileName )
        {
            lock ( threadLock )
            {
                string userSID = Identity;
                // No separator is added: "DOMAIN_user" and "orders.log" give
                // "DOMAIN_userorders.log". An empty name yields the plain identity key, which is
                // the same entry UserDebugger uses.
                userSID += logFileName; // add the name to differentiate a "per-item" log 
                if ( !knownDebugger.ContainsKey( userSID ) )
                {
                    knownDebugger.Add( userSID, new UserDebug( logFileName ) );
                }
                return knownDebugger[userSID];
            }
        }

        /// <summary>
        /// Switch for turning the debugging on and off
        /// </summary>
        /// <seealso cref="ALVORIA.CrmDataProvider.BrimeZa.UserDebug.StartMemberDebugging(string)"/>
        /// <seealso cref="ALVORIA.CrmDataProvider.BrimeZa.IStaticDebugger"/>
        public static bool DebuggingIsActive
        {
            get { return debugMode; }
            set { debugMode = value; }
        }

        internal static bool ZipLogFile(string logFileName)
        {
            // Both overloads only forward to ZipFunctions.
            return ZipFunctions.ZipLogFile(logFileName);
        }

        internal static bool ZipLogFile(string logFileName, bool addDateToZipFileName)
        {
            return ZipFunctions.ZipLogFile(logFileName, addDateToZipFileName);
        }
 
        #region privates
        private static string debugFolderLocation = null;
        #endregion 
    }
}

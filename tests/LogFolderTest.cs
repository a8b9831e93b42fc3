using System;
using System.IO;
using Xunit;

// The tests share the static Debugger, so they run one after another.
[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace ALVORIA.CrmDataProvider.BrimeZa.Tests
{
    /// <summary>
    /// Gives each test its own temporary log folder, with debugging on and file output only
    /// </summary>
    public abstract class LogFolderTest : IDisposable
    {
        protected string folder;

        protected LogFolderTest()
        {
            Debugger.DebuggingIsActive = false;
            Debugger.Debugtarget = Debugger.eDebugTarget.eFile;
            Debugger.StackTraceLogDepth = 2;
            Debugger.FullStackTrace = false;
            Debugger.ThrowOnException = true;
            folder = Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString() );
            Directory.CreateDirectory( folder );
            Debugger.DebugFolderLocation = folder;
            Debugger.DebuggingIsActive = true;
        }

        protected string[] ReadLog( string inLogFileName )
        {
            return File.ReadAllLines( Path.Combine( folder, inLogFileName ) );
        }

        public void Dispose()
        {
            Debugger.DebuggingIsActive = false;
            Directory.Delete( folder, true );
        }
    }
}

using System;
using System.IO;
using ALVORIA.CrmDataProvider.BrimeZa;

namespace Example
{
    /// <summary>
    /// Writes a nested block with an error to debug.log in the folder given on the command line,
    /// then prints that log
    /// </summary>
    public static class Program
    {
        public static void Main( string[] args )
        {
            Debugger.DebuggingIsActive = true;
            Debugger.DebugFolderLocation = Path.GetFullPath( args[0] );

            IDebugger block = Debugger.UserDebugger.StartMemberDebugging( "Main", "example started" );
            block.Information( "reading the order" );
            IDebugger inner = Debugger.UserDebugger.StartMemberDebugging( "ParseOrder" );
            try
            {
                int.Parse( "twelve" );
            }
            catch ( Exception e )
            {
                inner.Error( e );
            }
            inner.StopMemberDebugging();
            block.StopMemberDebugging();

            Console.Write( File.ReadAllText( Path.Combine( Debugger.DebugFolderLocation, "debug.log" ) ) );
        }
    }
}

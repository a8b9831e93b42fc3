using System;

namespace ALVORIA.CrmDataProvider.BrimeZa
{
    /// <summary>
    /// An open block, handed out by <see cref="UserDebug.StartMemberDebugging(string, string)"/>
    /// </summary>
    public interface IDebugger
    {
        /// <summary>
        /// Writes an Information line
        /// </summary>
        /// <param name="inMessage">text of the line</param>
        void Information( string inMessage );

        /// <summary>
        /// Writes an Error line for the exception, followed by its stack trace
        /// </summary>
        /// <param name="e">the exception to log</param>
        void Error( Exception e );

        /// <summary>
        /// Writes an InnerError line for the exception, followed by its stack trace
        /// </summary>
        /// <param name="e">the inner exception to log</param>
        void InnerError( Exception e );

        /// <summary>
        /// The last exception stored by the owning <see cref="UserDebug"/>
        /// </summary>
        Exception LastException { get; set; }

        /// <summary>
        /// Writes the EndBlock line and closes the block
        /// </summary>
        void StopMemberDebugging();
    }
}

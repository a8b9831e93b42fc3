using System;

namespace ALVORIA.CrmDataProvider.BrimeZa
{
    /// <summary>
    /// The debugger handed out by <see cref="Debugger.StaticDebugger"/>
    /// </summary>
    public interface IStaticDebugger
    {
        /// <summary>
        /// Writes an Information line
        /// </summary>
        /// <param name="inMessage">text of the line</param>
        void Information( string inMessage );
    }
}

using System;

namespace ALVORIA.CrmDataProvider.BrimeZa
{
    /// <summary>
    /// Marks a method with the name it logs its blocks under
    /// </summary>
    [AttributeUsage( AttributeTargets.Method )]
    internal class MethodNameAttribute : Attribute
    {
        private string methodName;

        /// <summary>
        /// Keeps the given method name
        /// </summary>
        /// <param name="inMethodName">name the method logs under</param>
        public MethodNameAttribute( string inMethodName )
        {
            methodName = inMethodName;
        }

        /// <summary>
        /// The method name given to the constructor
        /// </summary>
        public string MethodName
        {
            get { return methodName; }
        }
    }
}

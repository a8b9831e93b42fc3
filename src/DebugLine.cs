/*
 * Represents one log record as a dictionary from column to value. New fills every column from the
 * message type, indent, instance ID, method name and calling assembly. ToString joins the columns
 * with '|' in a fixed order that ends with the "~EOL~" marker. The typed properties read the same
 * dictionary, and Message is the only one that writes back, prefixing the stored indent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace ALVORIA.CrmDataProvider.BrimeZa
{
    public class DebugLine
    {
        public enum eColumn
        {
            TimeStamp = 0,
            MessageType,
            MethodName,
            Message,
            ThreadNameAndID,
            LegacyColumnInvokes,
            MethodInstanceID,
            CallingAssembly,
            EOLIdentifier = 99
        }

        private string indent;
        Dictionary<eColumn, object> lineData = new Dictionary<eColumn, object>();
        /// <summary>
        /// Adding all nine keys up front means the indexer assignments in New replace existing
        /// entries, and no getter hits a missing key.
        /// </summary>
        private DebugLine()
        {
            lineData.Add( eColumn.TimeStamp, null );
            lineData.Add( eColumn.MessageType, null );
            lineData.Add( eColumn.MethodName, null );
            lineData.Add( eColumn.Message, null );
            lineData.Add( eColumn.ThreadNameAndID, null );
            lineData.Add( eColumn.LegacyColumnInvokes, null );
            lineData.Add( eColumn.MethodInstanceID, null );
            lineData.Add( eColumn.CallingAssembly, null );
            lineData.Add( eColumn.EOLIdentifier, null );
        }

        internal static DebugLine New( Debugger.eMsgType inType, string inIndent, string instanceID, string methodName, string callingAssembly )
        {
            DebugLine line = new DebugLine();
            line.Attribute[eColumn.TimeStamp] = DateTime.Now;
            // Every named eMsgType is at most 11 characters, so this column always comes out 12
            // wide: Error becomes "Error" followed by seven underscores.
            line.Attribute[eColumn.MessageType] = inType.ToString().PadRight( 12, '_' );
            line.Attribute[eColumn.MethodName] = methodName;
            // The message starts as just the indent; the Message setter later stores the indent
            // plus the text.
            line.Attribute[eColumn.Message] = inIndent;
            // An unnamed thread has a null Name, which concatenates as empty, giving for example
            // ";7".
            line.Attribute[eColumn.ThreadNameAndID] = Thread.CurrentThread.Name + ";" + Thread.CurrentThread.ManagedThreadId;
            line.Attribute[eColumn.LegacyColumnInvokes] = "unusedOnnewDebug";
            // Example: instanceID "abc" and methodName "Save" give "abc_Save"; a null instanceID
            // gives "_Save".
            line.Attribute[eColumn.MethodInstanceID] = instanceID + "_" + methodName;
            line.Attribute[eColumn.CallingAssembly] = callingAssembly;
            line.Attribute[eColumn.EOLIdentifier] = "~EOL~";
            line.indent = inIndent;

            return line;
        }
        public Dictionary<eColumn, object> Attribute { get { return lineData; } }
        public DateTime TimeStamp { get { return (DateTime) Attribute[eColumn.TimeStamp]; } }
        public string MessageType { get { return Attribute[eColumn.MessageType].ToString(); } }
        /// <summary>
        /// The getters call ToString on the stored value, so a null methodName or callingAssembly
        /// passed to New makes the matching getter and ToString throw NullReferenceException.
        /// </summary>
        public string MethodName { get { return Attribute[eColumn.MethodName].ToString(); } }
        public string CallingAssembly{ get { return Attribute[eColumn.CallingAssembly].ToString(); } }
        /// <summary>
        /// Setting "done" with an indent of two spaces stores "  done", and the getter returns it
        /// with the indent included.
        /// </summary>
        public string Message { get { return Attribute[eColumn.Message].ToString(); } set { Attribute[eColumn.Message] = indent + value; } }
        public string ThreadNameAndID { get { return Attribute[eColumn.ThreadNameAndID].ToString(); } }
        public string LegacyColumnInvokes { get { return Attribute[eColumn.LegacyColumnInvokes].ToString(); } }
        public string MethodInstanceID { get { return Attribute[eColumn.MethodInstanceID].ToString(); } }
        public override string ToString()
        {
            // A colon, not a dot, comes before the milliseconds; the fields follow the order
            // written here, not the numeric eColumn order.
            string message = ((DateTime)Attribute[eColumn.TimeStamp]).ToString( "yyyy-MM-dd HH:mm:ss:fff" );

            message += "|";
            message += Attribute[eColumn.MessageType].ToString();

            message += "|";
            message += Attribute[eColumn.MethodName].ToString();

            message += "|";
            message += Attribute[eColumn.Message].ToString();

            message += "|";
            message += Attribute[eColumn.ThreadNameAndID].ToString();

            message += "|";
            message += Attribute[eColumn.LegacyColumnInvokes].ToString();

            message += "|";
            message += Attribute[eColumn.MethodInstanceID].ToString();

            message += "|";
            message += Attribute[eColumn.CallingAssembly].ToString();

            message += "|";
            message += Attribute[eColumn.EOLIdentifier].ToString();

            return message;
        }

    }
}

/*
 * Read/write boolean host parameter. The constructor hands the initial value to DetachQueue.
 * InsertToolbox encodes the bool with the inherited RegisterMethod (true 1, false 0) and writes
 * the word through the host's CheckSolution, logging a warning on failure. QuoteComponent parses
 * text before calling RequestSet.
 */
using System;
using System.Diagnostics;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor.Exceptions;

namespace PRIRORA.IODevice
{
    public sealed class EditorHelper : PaneProvider
    {
        #region Life Cycle
        public EditorHelper(DriveEventArgs host, UInt16 function, string variableName, bool comparand)
            : base(host, function, variableName)
        {
            DetachQueue(comparand);
        }
        #endregion

        #region Methods
        protected override bool InsertToolbox(bool value)
        {
            DriveEventArgs host = BitField;
            UInt16 function;

            if ( host == null )
            {
                return false;
            }

            if ( !RegisterMethod(value, out function) )
            {
                return false;
            }

            if ( !host.CheckSolution(DisableImage, function) )
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "{0} SetValueInHost({1}): host word failed to write to bitfield", this, value);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Set value of an read/write boolean parameter
        /// </summary>
        /// <param name="tokenizedStr"></param>
        override protected internal bool QuoteComponent(string tokenizedStr)
        {
            bool value;
            // bool.TryParse accepts "true" or "FALSE" in any case and with surrounding spaces, but
            // not "1" or "yes". On a parse failure it returns false without calling RequestSet.
            return bool.TryParse(tokenizedStr, out value) && RequestSet(value);
        }
        #endregion
    };
}

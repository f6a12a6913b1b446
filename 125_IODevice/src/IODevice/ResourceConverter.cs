/*
 * Read-only boolean parameter. IsReadOnly is always true. Both the write path InsertToolbox and
 * the text path QuoteComponent return false without contacting the host. Encoding, decoding and
 * comparison are inherited from PaneProvider, where a nonzero word means true.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor.Exceptions;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Defines a read-only boolean parameter
    /// </summary>
    public sealed class ResourceConverter : PaneProvider
    {
        #region Life Cycle
        public ResourceConverter(DriveEventArgs host, UInt16 function, string variableName)
            : base(host, function, variableName)
        {
        }
        #endregion

        #region Accessors
        public override bool IsReadOnly { get { return true; } }
        #endregion

        #region Methods
        override protected bool InsertToolbox(bool value)
        {
            return false;
        }

        override protected internal bool QuoteComponent(string tokenizedStr)
        {
            return false;
        }
        #endregion

    }
}

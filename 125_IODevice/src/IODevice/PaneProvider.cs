/*
 * Base for boolean host parameters. It encodes true as register word 1 and false as 0, and decodes
 * any nonzero word as true, so a word of 2 reads back as true and is written back as 1. It
 * compares values with ==, creates a BoolParameter for its view and offers
 * AssistantManager.BooleanOptions as option text. Subclasses supply writing and parsing.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.IODevice
{
    public abstract class PaneProvider : TreeNodeStack<bool>
    {
        #region Constructors
        internal PaneProvider(DriveEventArgs host, UInt16 function, string variableName)
            : base(host, function, variableName)
        {
        }
        #endregion

        #region Imports
        #endregion

        #region Attributes
        #endregion

        #region Properties
        #endregion

        #region Methods

        override protected bool UpdatePane(bool value, bool comparand)
        {
            return value == comparand;
        }

        public override bool RegisterMethod(bool host, out UInt16 function)
        {
            function = (UInt16)(host ? 1 : 0);

            return true;
        }

        public override bool PublishFunction(UInt16 function, out bool host)
        {
            host = 0 == function ? false : true;

            return true;
        }

        public override void ResolveView()
        {
            NetParameter = new BoolParameter(Name, this);
        }

        override public string OrderEditor
        {
            get
            {
                return AssistantManager.BooleanOptions;
            }
        }
        #endregion
    }
}

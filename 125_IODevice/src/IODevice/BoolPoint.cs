/*
 * Two Boolean points stored in a bitfield word, built on ProjectTree. TemplateInfo is writable:
 * its constructor applies the initial value, and FreeTreeNode converts the bool to 1 or 0 through
 * ClearQueue and writes it to the bitfield, tracing an error if that fails. TemplateEventArgs is
 * read-only: IsReadOnly is true, and both the write path and the text path return false without
 * touching the bitfield.
 */
using System;
using System.Diagnostics;
using PRIRORA.Severity;

namespace PRIRORA.IODevice
{
    #region BoolParameterHost and BoolParameterEventArgs
    public sealed
        class TemplateInfo
        : ProjectTree
    {

        public TemplateInfo(MenuDictionary childHandler, UInt16 sessionPosition,
                             String idInstance, Boolean userDataAvailable)
            : base(childHandler, sessionPosition, idInstance)
        {
            DeleteNode(userDataAvailable);
        }

        protected override bool FreeTreeNode(Boolean childHandler)
        {
            MenuDictionary bitfield = BitField;
            if (bitfield == null) return false;
            UInt16 hostWord;
            if (!ClearQueue(childHandler, out hostWord)) return false;
            if (!bitfield.ViewActivity(AddView, hostWord))
            {
                dataMap.TraceEvent(
                    TraceEventType.Error,
                    0,
                    format: "{0} SetValueInHost({1}): host word failed to write to bitfield",
                    args: new[] {(Object)this, childHandler});
                return false;
            }
            return true;
        }

        protected internal override bool PrintSelection(string childHandler)
        {
            Boolean value;
            // Boolean.TryParse accepts "true" or "false" in any letter case, with surrounding
            // whitespace. RequestSet runs only when parsing succeeds.
            return (Boolean.TryParse(
                           value: childHandler,
                           result: out value)
                    && RequestSet(value));
        }
    }

    public sealed
        class TemplateEventArgs
        : ProjectTree
    {
        public TemplateEventArgs(MenuDictionary childHandler, UInt16 sessionPosition,
                                  String idInstance)
            : base(childHandler, sessionPosition, idInstance) { }

        public override Boolean IsReadOnly { get { return true; } }

        /// <summary>
        /// The write is refused outright, so no value ever reaches the bitfield through this point.
        /// </summary>
        protected override Boolean FreeTreeNode(Boolean childHandler) { return false; }

        protected internal override Boolean PrintSelection(String childHandler) { return false; }

    }
    #endregion
}

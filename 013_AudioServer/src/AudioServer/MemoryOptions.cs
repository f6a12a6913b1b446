/*
 * A switch assigner that runs the base switch action and then forwards the resulting value to its
 * generic function. It forwards only when that function is an XmlFileToken and the base did not
 * set ignoreAction.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class MemoryOptions : SwitchGenericAssignerFunction
    {
        public MemoryOptions(string id, AssignerRegularity assigner, int sessionId, int mapping, string[] names, XmlFileToken ssUsbXFunction)
            : base(id, assigner, sessionId, mapping, names, ssUsbXFunction) { }

        /// <summary>
        /// Null when the generic function is missing or is not an XmlFileToken.
        /// </summary>
        public XmlFileToken AttachPage
        {
            get { return GenericFunction as XmlFileToken; }
        }

        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            ValueEventArgs val = base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawInputVal, out ignoreAction);

            // The value is forwarded only after the base action has produced it and decided not to
            // ignore it. The value is returned unchanged either way.
            if (!ignoreAction && (AttachPage != null))
            {
                AttachPage.fontCount(val);
            }

            return val;
        }
    }
}

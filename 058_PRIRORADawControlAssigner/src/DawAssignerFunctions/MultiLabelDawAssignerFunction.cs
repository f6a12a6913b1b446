/*
 * Shows several DAW label messages side by side in one text block, with each message owning an
 * equal-length span. The block length is the individual length times the message count, and each
 * message's offset is its index times the individual length. For three messages of length 6, the
 * block is 18 characters with offsets 0, 6 and 12. The first message is the base's own, and the
 * rest are added as extra receive-only handlers.
 */
using System.Collections.Generic;

namespace PRIRORA.DawControl.Assigner.DawAssignerFunctions
{
    public class MultiLabelDawAssignerFunction : LabelDawAssignerFunction
    {
        /// <summary>
        /// The list must hold at least one message and each message only once, since indexing entry
        /// 0 and Dictionary.Add both throw otherwise.
        /// </summary>
        public MultiLabelDawAssignerFunction(PRIRORA.NetworkTypes.FunctionId functionId, string[] legends,
            IReadOnlyList<DawControlMessage> dawControlMessages, int individualLabelLength,
            PRIRORA.NetworkTypes.DisplayAs displayAs = PRIRORA.NetworkTypes.DisplayAs.DisplayAsString)
            : base(functionId, legends, dawControlMessages[0], individualLabelLength * dawControlMessages.Count, displayAs)
        {
            // First control is this handled here, and we're given the offset if overloaded for the rest.
            m_messageOffsets.Add(dawControlMessages[0], 0);

            for (int i = 1; i < dawControlMessages.Count; i++)
            {
                DawControlMessage dawControlMessage = dawControlMessages[i];
                m_messageOffsets.Add(dawControlMessage, i * individualLabelLength);

                AddAdditionalMessageHandler(dawControlMessages[i], s_sendsToDaw, s_receivesFromDaw);
            }
        }

        protected override int GetStringWriteIndexForMessage(DawControlMessage dawControlMessage)
        {
            int offset;
            // A message with no offset is traced and asserted; if execution continues, it writes
            // at offset 0.
            if (!m_messageOffsets.TryGetValue(dawControlMessage, out offset))
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GetStringWriteIndexForMessage has no index for {0} in function {1}", dawControlMessage, this.Id);

                PRIRORA.UtilsLib.PriroraAssert.Assert(false);
            }

            return offset;
        }

        private readonly Dictionary<DawControlMessage, int> m_messageOffsets = new Dictionary<DawControlMessage, int>();
    }
}

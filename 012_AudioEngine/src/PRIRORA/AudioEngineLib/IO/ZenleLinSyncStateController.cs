/*
 * Sends a fixed clock sync source message, selecting Blacklight, for each per-card node on
 * construction and again on every ResendMessages call. Because the content is fixed, there is no
 * state to keep between sends.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioEngineLib.IO
{
    public sealed class ZenleLinSyncStateController
    {
        public enum ClockSyncSource
        {
            Blacklight = 1,
            Dante = 2,
        }
        
        public ZenleLinSyncStateController(DspConnections dspConnections)
        {
            PriroraAssert.Assert(dspConnections != null, "dspConnections != null");

            // Sent at once on construction, without waiting for a resend.
            SendMessage(dspConnections);
        }

        public void ResendMessages(ISendsToConnections connectionsForResend)
        {
            PriroraAssert.Assert(connectionsForResend != null, "connectionsForResend != null");

            SendMessage(connectionsForResend);
        }

        private void SendMessage(ISendsToConnections connectionsForResend)
        {
            PriroraAssert.Assert(connectionsForResend != null, "connectionsForResend != null");

            // Sends one message per value from AllRegulars. Each value minus one becomes the node
            // ID, the same node numbering ZenleLinSrcStateController uses.
            foreach (var i in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerBlacklightCard))
            {
                var message = TxMessage.Allocate(87, 128);

                message.AddInt(i - 1); // arg 0: X Node ID
                message.AddInt((int)ClockSyncSource.Blacklight); // arg 1: SYNC State
                message.AddInt((int)(int)ClockSyncSource.Blacklight); // arg 2: CONTROL - 1
                
                connectionsForResend.SendMessage(message);
            }
        }
    }
}

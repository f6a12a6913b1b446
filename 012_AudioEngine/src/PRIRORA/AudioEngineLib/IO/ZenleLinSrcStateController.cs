/*
 * Sends a fixed SRC state message for each per-card node as soon as the object is constructed, and
 * again on every ResendMessages call. The message content never changes, so the class keeps no
 * state.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioEngineLib.IO
{
    public sealed class ZenleLinSrcStateController
    {
        public enum SrcState
        {
            Off = 1,
            On = 2,
        }
        
        public enum ControlOverBlacklight
        {
            Disabled = 0,
            Enabled = 1,
        }

        public ZenleLinSrcStateController(DspConnections dspConnections)
        {
            PriroraAssert.Assert(dspConnections != null, "dspConnections != null");
            
            // The state goes out immediately, before any caller can use the object.
            SendMessage(dspConnections);
        }

        public void ResendMessages(ISendsToConnections connectionsForResend)
        {
            PriroraAssert.Assert(connectionsForResend != null, "connectionsForResend != null");

            SendMessage(connectionsForResend);
        }

        private void SendMessage(ISendsToConnections connections)
        {
            PriroraAssert.Assert(connections != null, "connectionsForResend != null");

            // Sends one message per value from AllRegulars. Each value minus one becomes the node
            // ID, so if the values start at 1 the first ID is 0.
            foreach (var i in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerBlacklightCard))
            {
                var message = TxMessage.Allocate(86, 128);

                message.AddInt(i - 1); // arg 0: X Node ID
                message.AddInt((int)SrcState.Off); // arg 1: SRC State - OFF = 1, ON = 2
                message.AddInt(2); // arg 2: CONTROL
                
                connections.SendMessage(message);
            }
        }
    }
}

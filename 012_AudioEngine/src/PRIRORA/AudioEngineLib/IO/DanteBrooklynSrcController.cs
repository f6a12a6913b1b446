/*
 * Sends the SRC in-state to the DSP, skips repeats, and remembers the last value sent so it can be
 * replayed on other connections. LastInStateAppliedToHardwareChanged fires after each actual send
 * from ApplySrcInStateToHardware, and never from ResendMessages.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;
using System;

namespace PRIRORA.AudioEngineLib.IO
{
    public sealed class DanteBrooklynSrcController : IControlsSrc
    {
        private readonly DspConnections dspConnections;
        /// <summary>
        /// Null until the first apply, which marks that nothing has been sent yet.
        /// </summary>
        private bool? lastInStateAppliedToHardware;
        private readonly object lockObject = new object();

        public DanteBrooklynSrcController(DspConnections dspConnections)
        {
            PriroraAssert.Assert(dspConnections != null, "dspConnections != null");

            this.dspConnections = dspConnections;
        }

        public bool? LastInStateAppliedToHardware
        {
            get
            {
                // Read under the lock so it matches the value recorded by the last send.
                lock (lockObject)
                {
                    return lastInStateAppliedToHardware;
                }
            }
        }

        void IControlsSrc.ApplySrcInStateToHardware(bool inState)
        {
            lock (lockObject)
            {
                // Example: after true has been sent, another true returns here with no message and
                // no event, while false is sent and recorded.
                if (lastInStateAppliedToHardware.HasValue && lastInStateAppliedToHardware.Value == inState)
                {
                    return;
                }

                SendSrcInState(dspConnections, inState);
                lastInStateAppliedToHardware = inState;
            }

            // Raised after the lock is released, so listeners do not run while lockObject is held.
            OnLastInStateAppliedToHardwareChanged();
        }

        public void ResendMessages(ISendsToConnections connectionsForResend)
        {
            PriroraAssert.Assert(connectionsForResend != null, "connectionsForResend != null");

            lock (lockObject)
            {
                // Before the first apply there is nothing to replay, so nothing is sent.
                if (lastInStateAppliedToHardware.HasValue)
                {
                    SendSrcInState(connectionsForResend, lastInStateAppliedToHardware.Value);
                }
            }
        }

        private void SendSrcInState(ISendsToConnections connections, bool inState)
        {
            PriroraAssert.Assert(connections != null, "connectionsForResend != null");
            var message = TxMessage.Allocate(79, 128);
            message.AddBool(inState);

            connections.SendMessage(message);
        }

        public event EventHandler LastInStateAppliedToHardwareChanged;
        
        private void OnLastInStateAppliedToHardwareChanged()
        {
          LastInStateAppliedToHardwareChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

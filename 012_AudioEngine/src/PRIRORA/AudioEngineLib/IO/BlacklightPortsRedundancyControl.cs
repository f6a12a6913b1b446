/*
 * Carries the Blacklight port redundancy state in both directions between a RedundancyController
 * and the DSP. Incoming messages are read as one completion flag per redundancy control, and each
 * flag is passed to the controller with the sender's rank. Outgoing, the controller calls
 * ApplyRedundantStatesToHardware, whose states are copied, remembered and sent. ResendMessages
 * repeats the last remembered states to another set of connections. lockObject guards the
 * remembered states and each send.
 */
using System.Diagnostics;
using AudioEngine;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioEngineLib.IO
{
    public sealed class BlacklightPortsRedundancyControl : IAppliesRedundancyToHardware
    {
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("BlacklightPortsRedundancyControl");

        private readonly DspConnections dspConnections;
        private readonly object lockObject = new object();

        private RedundancyController redundancyController;
        /// <summary>
        /// Starts empty, so a resend before the first apply logs an error and sends nothing.
        /// </summary>
        private bool[] lastAppliedRedundantStatesFromUs = new bool[0];
        private readonly int numReportedStatuses;
        private readonly int numSettableStates;

        public BlacklightPortsRedundancyControl(DspConnections dspConnections,
            int numSettableStates, int numReportedStatuses)
        {
            this.dspConnections = dspConnections;
            this.numSettableStates = numSettableStates;
            this.numReportedStatuses = numReportedStatuses;

            this.dspConnections.ShowBitmap(90, HandleRedundancyChangeFromHardwareMessage);
        }

        public RedundancyController RedundancyController
        {
            get
            {
                return redundancyController;
            }
            set
            {
                PriroraAssert.Assert(value != null, "value != null");
                PriroraAssert.Assert(redundancyController == null, "m_redundancyController == null");
                redundancyController = value;
                // Gives the controller this object as its HardwareRedundancyApplier, which closes
                // the loop for outgoing states. The setter accepts a single non-null controller,
                // and only once.
                redundancyController.HardwareRedundancyApplier = this;
            }
        }

        public int NumReportedStatuses
        {
            get { return numReportedStatuses; }
        }

        public int NumSettableStates
        {
            get { return numSettableStates; }
        }

        public bool SetsRedundancyInPairs
        {
            get { return false; }
        }

        private void HandleRedundancyChangeFromHardwareMessage(ConnectionConverter receivedMessage)
        {
            // Twice the per-card maximum, covering both the primary and the secondary range paired
            // by GetPrimarySecondaryPortIndicesPair.
            var numDspCoreRedundancyControls = AssignerRegularityHelper.Max(AssignerRegularity.PerBlacklightCard) * 2;

            for (var i = 0; i < numDspCoreRedundancyControls; i++)
            {
                var isComplete = receivedMessage.SearchPath();

                // Every flag is still read when no controller is set, so later entries line up
                // with their indices.
                if (RedundancyController != null)
                {
                    RedundancyController.ProcessRedundancyStatusReportedByHardware(receivedMessage.CloseBookmark.DspRedundancyRank, i, isComplete.ToRedundancyStatus());
                }
            }
        }

        public PrimarySecondaryPortIndicesPair GetPrimarySecondaryPortIndicesPair(int index)
        {
            var halfNumDspCoreRedundancyControls =
                AssignerRegularityHelper.Max(AssignerRegularity.PerBlacklightCard);

            // Indices below the per-card maximum are primaries, paired with the index plus that
            // maximum; higher indices are secondaries. Example with a maximum of 4: index 1 gives
            // 1 and 5, and index 6 gives 2 and 6.
            return index < halfNumDspCoreRedundancyControls
                ? new PrimarySecondaryPortIndicesPair
                {
                    PrimaryIndex = index,
                    SecondaryIndex = index + halfNumDspCoreRedundancyControls
                }
                : new PrimarySecondaryPortIndicesPair
                {
                    PrimaryIndex = index - halfNumDspCoreRedundancyControls,
                    SecondaryIndex = index,
                };
        }

        void IAppliesRedundancyToHardware.ApplyRedundantStatesToHardware(bool[] states)
        {
            lock (lockObject)
            {
                lastAppliedRedundantStatesFromUs = (bool[])states.Clone(); // copy in case caller retains reference and modifies it

                PriroraAssert.Assert(lastAppliedRedundantStatesFromUs.Length == 1);
                // ProcessRedundancyStates takes lockObject again. C# locks are re-entrant on the
                // same thread, so this does not block.
                ProcessRedundancyStates(dspConnections);
            }
        }

        public void ResendMessages(ISendsToConnections connectionsForResend)
        {
            ProcessRedundancyStates(connectionsForResend);
        }

        private void ProcessRedundancyStates(ISendsToConnections connections)
        {
            lock (lockObject)
            {
                if (lastAppliedRedundantStatesFromUs == null || lastAppliedRedundantStatesFromUs.Length == 0)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Cannot send redundancy enabled states to hardware: we don't know what states to send.");
                    return;
                }
                
                var message = TxMessage.Allocate(33, 128);
                // Only the first state is sent, which matches the single-element array that
                // ApplyRedundantStatesToHardware asserts.
                var isEnabled = lastAppliedRedundantStatesFromUs[0];
                message.AddBool(isEnabled);

                connections.SendMessage(message);
            }
        }
    }
}

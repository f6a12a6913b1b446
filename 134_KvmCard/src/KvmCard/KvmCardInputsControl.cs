/*
 * Client-side control that forwards GPI states from KvmCardGpioBridge. It holds them back until
 * Prepare, then replays the bridge's latest cached states.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;

namespace KvmCard
{
    internal class KvmCardInputsControl : AssignerControl
    {
        private readonly KvmCardGpioBridge gpioBridge;
        private          bool              prepared = false;

        public KvmCardInputsControl(KvmCardGpioBridge bridge)
            : base("KvmCardInputsDriver", AssignerRegularity.PerKvmCard, 0, 0) => gpioBridge = bridge;

        public override void Display(ValueEventArgs e)
        { // no-op
        }

        public override void Prepare(PrepareEventArgs e)
        {
            prepared = true;
            if (gpioBridge.LastSentInputStates != null)
                SendInputStates(gpioBridge.LastSentInputStates);
        }

        /// <summary>
        /// States sent before Prepare are dropped, not queued; Prepare recovers only the most
        /// recent set.
        /// </summary>
        public void SendInputStates(GpioCollection inputStates)
        {
            if (prepared)
                Send(new GpioCollectionValueEventArgs(inputStates));
        }
    }
}

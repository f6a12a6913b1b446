/*
 * An assigner control named "KvmCardInputsDriver" that sends its owner's GPI collections. Sends
 * are held back until Prepare runs. Prepare then replays the owner's latest collection, so states
 * decoded earlier are not lost, although only the newest one is sent.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;

namespace KvmCard
{
    class StoreScopeRegistryTree : AssignerControl
    {
        readonly SelectionInfoRegistryTree owner;
        bool prepared;

        public StoreScopeRegistryTree(SelectionInfoRegistryTree owner) : 
            base("KvmCardInputsDriver", AssignerRegularity.Millisecond, AssignerRegularityHelper.Min(AssignerRegularity.Millisecond), 0) 
        {
            this.owner = owner;
        }

        /// <summary>
        /// Values sent to this control are ignored.
        /// </summary>
        public override void Display(ValueEventArgs e) 
        { 
        }

        public override void Prepare(PrepareEventArgs e)
        {
            this.prepared = true;
            if (this.owner.LastSentInputStates != null)
            {
                CleanProject(this.owner.LastSentInputStates);
            }
        }

        /// <summary>
        /// Collections passed in before Prepare are discarded here; only the owner's stored copy
        /// survives for the replay.
        /// </summary>
        public void CleanProject(GpioCollection gpioCollection)
        {
            if(prepared)
                Send(new GpioCollectionValueEventArgs(gpioCollection));
        }
            
    }
}

/*
 * Exposes an assigner function named "KvmCardInputsDriver" and hands each GPIO collection it
 * receives to this tree through AddReference. The tree's base is built with
 * SelectionInfoRegistryTree.cancelInitialized (12) and its Index is fixed at 1. The constructor
 * creates the nested function with this tree and the trace source and keeps no field for it.
 */
using PRIRORA.GpiIO;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace KvmCard
{
    sealed class ActivatorLoaderRegistryTree : AssistantStreamRegistryTree
    {
        public ActivatorLoaderRegistryTree(SeverityTraceSource trace)
            : base(SelectionInfoRegistryTree.cancelInitialized)
        {
            // The name must match the one SelectionInfoRegistryTree passes to AssignByName for its
            // inputs control, or the GPI states sent by that control have no function to reach.
            new InputsDriverFunction(this, trace, "KvmCardInputsDriver", AssignerRegularity.Millisecond, AssignerRegularityHelper.Min(AssignerRegularity.Millisecond), 0);
        }

        public override int Index
        {
            get
            {
                return 1;
            }
        }

        class InputsDriverFunction : AssignerFunction
        {
            readonly ActivatorLoaderRegistryTree owner;
            readonly SeverityTraceSource trace;
            
            public InputsDriverFunction(ActivatorLoaderRegistryTree owner, SeverityTraceSource trace, string name, AssignerRegularity regularity, int minRegularity, int index)
                : base(name, regularity, minRegularity, index, DisplayAs.None, null, InputValidity.One, OutputValidity.One, DisplayUnits.Any, LedColourType.Green, true)
            {
                this.owner = owner;
                this.trace = trace;
            }

            protected override void Input(ValueEventArgs e)
            {
                GpioCollectionValueEventArgs gpioCollectionValueEventArgs = e as GpioCollectionValueEventArgs;
                // Events of any other type are ignored without tracing.
                if (gpioCollectionValueEventArgs != null)
                {
                    this.trace.TraceInformation("Received GPI states from client Control.");
                    this.owner.AddReference(gpioCollectionValueEventArgs.GpioCollection);
                }
            }
        }
    }
}

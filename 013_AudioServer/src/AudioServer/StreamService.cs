/*
 * Real-valued knob with the attack legends, shown as time on a logarithmic scale, default 5.0
 * within 0.03 to 100.0. Linking, snapshot storage and grouping all use the Offset form. Hardware
 * updates call DisposeNetwork on the parent block.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
    internal class StreamService : RealGenericFunction
    {
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(5.0);

        private readonly AssistantStream parentBlock;

        /// <summary>
        /// The base receives the default, the range 0.03 to 100.0 and two NaN arguments.
        /// </summary>
        public StreamService(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, AssistantStream activeNames)
            : base(defaultValue, 0.03, 100.0, double.NaN, double.NaN, false)
        {
            // Set before SetFunctions because the storage reads parentBlock.AutoSection.
            parentBlock = activeNames;

            // LinkBehaviour.Offset matches the Offset storage and Offset grouping passed alongside
            // it.
            base.SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsTime, StandardLegends.DynAttackLegends, this, false, ScaleType.Logarithmic, double.NaN, double.NaN, 1.0, DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Offset, false, false, 1.0), new OffsetRealSnapshotStorageGenericStorage(this, parentBlock.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this, null));
        }

        protected override void UpdateHardware()
        {
            parentBlock.DisposeNetwork();
        }
    }
}

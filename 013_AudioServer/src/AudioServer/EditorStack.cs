/*
 * Exposes a ChorusVoices choice, starting at Two, as an enum control with its own legends. It is
 * stored in snapshots and linked to a master when grouped. Each time the value reaches hardware,
 * it is logged and the owning AspectSite is told to rebuild through BatchBuildTemplate.
 */
using System.Diagnostics;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    // ReSharper disable once InconsistentNaming
    internal class EditorStack : EnumGenericFunction<ChorusVoices>
    {
        private readonly AspectSite chorusBlock;
        private static readonly EnumValueEventArgs<ChorusVoices> DefaultValue =
            new EnumValueEventArgs<ChorusVoices>(ChorusVoices.Two);

        public EditorStack(string functionName, int regular, AssignerRegularity regularity,
            int number, AspectSite block)
            : base(DefaultValue, null, false)
        {
            // Stored for UpdateHardware; the same block's AutoSection also backs the snapshot
            // storage created below.
            chorusBlock = block;
            SetFunctions(
                new EnumGenericAssignerFunction<ChorusVoices>(functionName, regularity, regular, number,
                    StandardLegends.ChorusVoicesLegends, this, DisplayAs.ChorusVoices),
                new SnapshotStorageGenericStorage(this, block.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            AspectSite.sessionHandle
                .TraceEvent(TraceEventType.Verbose, 0,
                    "ChorusStereoVoicesFunction: Update Hardware called with value {0}",
                    CurrentEnumValue.EnumValue);
            chorusBlock.BatchBuildTemplate();
        }
    }
}

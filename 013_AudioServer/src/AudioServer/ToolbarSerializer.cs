/*
 * An enum control that selects the DelayMode used by a TeltanexCollection, starting at
 * DelayInDistance. Its UpdateHardware override calls the owner's CloseDrive. The knob shows the
 * single legend "Mode", and values are stored in snapshots with link-to-master grouping.
 */
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
    class ToolbarSerializer : EnumGenericFunction<DelayMode>
    {
        const DelayMode defaultMode = DelayMode.DelayInDistance;
        static readonly EnumValueEventArgs<DelayMode> defaultValue = EnumValueEventArgs<DelayMode>.GetEnumValueEventArgs(defaultMode);
        /// <summary>
        /// Built once, when the class is first used, so Options.IsBroadcastFamily is read only at
        /// that moment. The array holds five modes, or six with DelayInFrames placed after
        /// DelayInMilliseconds, and this order is what the base receives.
        /// </summary>
        public static readonly DelayMode[] currentValues = new[]
        {
            DelayMode.DelayInDistance, DelayMode.DelayInSamples, DelayMode.DelayInMilliseconds
        }
        .Concat(Options.Options.IsBroadcastFamily ? new[] { DelayMode.DelayInFrames } : new DelayMode[0])
        .Concat(new[] { DelayMode.DelayInSeconds, DelayMode.DelayInSmallDistance })
        .ToArray();
        readonly TeltanexCollection delayBlock;
        static readonly string[] legends = new string[]
        {
            "Mode"
        };

        public ToolbarSerializer(string functionName, AssignerRegularity regularity, int oscPort, int assignerId, TeltanexCollection owner)
            : base(defaultValue, currentValues, false)
        {
            SetFunctions(new EnumGenericAssignerFunction<DelayMode>(functionName, regularity, oscPort, assignerId, legends, this, DisplayAs.DisplayAsEnum),
                         new SnapshotStorageGenericStorage(this, owner.AutoSection),
                         new LinkToMasterSlaveGenericGrouping(this));

            delayBlock = owner;
        }

        protected override void UpdateHardware()
        {
            delayBlock.CloseDrive();
        }
    }
}

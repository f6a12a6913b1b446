/*
 * Defines a per-tap enumerated selector over MultiTapDelayFilterType on a BitmapType block,
 * defaulting to None. The constructor builds suffixed legends from FilterTypeLegends and shows
 * them on a Selector3 enum assigner. It stores the value with plain snapshot storage, groups it
 * with LinkToMasterSlaveGenericGrouping and registers all three. UpdateHardware traces the enum
 * value and calls DisconnectDialog with the zero-based tap.
 */
using System.Diagnostics;
namespace AudioServer
{
    using PRIRORA.DisplayUtils;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    class DeviceLayout : EnumGenericFunction<MultiTapDelayFilterType>
    {
        public DeviceLayout(
            string name,
            int regular,
            AssignerRegularity regularity,
            int index,
            BitmapType block,
            string legendSuffix)
            : base(defaultValue, null, false)
        {
            this.block = block;

            // One extra slot, because entry 0 is repeated without the suffix at the front; an
            // empty legend array throws on filterTypes[0].
            string[] filterTypes = StandardLegends.FilterTypeLegends;
            var legends = new string[filterTypes.Length + 1];
            legends[0] = filterTypes[0];
            for (int i = 0; i < filterTypes.Length; i++)
            {
                legends[i + 1] = $"{filterTypes[i]}{legendSuffix}";
            }

            var functionSelect = new EnumGenericAssignerFunction<MultiTapDelayFilterType>(name, regularity, regular, index, legends, this, DisplayAs.Selector3);
            var storageFunctionSelect = new SnapshotStorageGenericStorage(this, this.block.AutoSection);
            var masterSlaveFunctionSelect = new LinkToMasterSlaveGenericGrouping(this);
            SetFunctions(functionSelect, storageFunctionSelect, masterSlaveFunctionSelect);

            // Index 1 gives tap 0; an index of 0 would yield -1.
            tapIndex = index - 1;
        }
        
        private readonly BitmapType block;
        private readonly int tapIndex;
        
        private static readonly EnumValueEventArgs<MultiTapDelayFilterType> defaultValue = new EnumValueEventArgs<MultiTapDelayFilterType>(MultiTapDelayFilterType.None);

        protected override void UpdateHardware()
        {
            BitmapType.sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "MultiTapDelayFilterTypeFunction: Update Hardware called with value {0}",  CurrentEnumValue.EnumValue);
            block.DisconnectDialog(tapIndex);
        }
    }
}

/*
 * Defines the LFE gain pan function, shown as a gain, with a range of -10000 to 10 and a start at
 * -10000, the bottom of that range. Its grouping comes from IHasReplaceableGenericGrouping, so one
 * builder produces both the normal grouping set at construction and a format-locked one.
 */
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Options;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    class PanLfeGainFunction : PanningRealGenericFunction, IHasReplaceableGenericGrouping
    {
        private static readonly RealValueEventArgs s_initVal = RealValueEventArgs.GetRealValueEventArgs(-10000);

        public PanLfeGainFunction(string name, AssignerRegularity regularity, int regular, int index, PanSection panSection)
            : base(panSection, PanParameter.LfeGain, s_initVal, -10000, 10, -85, double.NaN)
        {
            var assignerFunction = new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.DisplayAsGain, StandardLegends.PanLfeLegends,
                                                                   genFunc: this);

            GenericStorage storage;
            if (!Options.Options.IsControlRoomCoreFamily)
            {
                storage = new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection);
            }
            else
            {
                storage = new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.Panning);
            }

            // Construction asks for the Normal purpose, so the function starts with
            // offset-relative master/slave grouping.
            SetFunctions(assignerFunction, 
                        storage, 
                        ((IHasReplaceableGenericGrouping)this).BuildGenericGrouping(GenericGroupingPurpose.Normal));
        }
        GenericGrouping IHasReplaceableGenericGrouping.BuildGenericGrouping(GenericGroupingPurpose groupingPurpose)
        {
            // FormatLocked takes its grouping from FormatLockableGroupingBuilder; any other
            // purpose gets a new offset-relative master/slave grouping.
            if (groupingPurpose == GenericGroupingPurpose.FormatLocked)
            {
                return FormatLockableGroupingBuilder.BuildFormatLockedGrouping(this);
            }
            return new OffsetRelativeMasterSlaveGenericGrouping(this);
        }
    }
}

/*
 * Builds the LFE gain pan control, a real value from -10000 to 10 with -85 passed as the reset
 * value. Its grouping can be rebuilt on request. Normally it is an offset relative master/slave
 * grouping; when the FormatLockable purpose is asked for, it is a format-locked grouping instead.
 * Storage follows the same product-family split as the other pan controls.
 */
namespace AudioServer.Common
{
    using PRIRORA.GenericFunctionLib;

    using PRIRORA.AudioServer.Common.AudioUtils;

    using PRIRORA.NetworkTypes;

    using PRIRORA.AudioServer.Common.ProcessingBlockLib;

    using PRIRORA.DisplayUtils;

    internal class PanLfeFunction : PanningRealGenericFunction, IHasReplaceableGenericGrouping
    {
        /// <summary>
        /// Starts at -10000, the same value passed to the base as the minimum.
        /// </summary>
        private static readonly RealValueEventArgs defaultInitValue = new RealValueEventArgs(-10000);

        public PanLfeFunction(string name, AssignerRegularity regularity, int regular, int functionNumber, PanSection panSection)
            : base(panSection, PanParameter.LfeGain, defaultInitValue, -10000, 10, -85)
        {
            var generic = new KnobGenericAssignerFunction(name, regularity, regular, functionNumber, DisplayAs.DecibelsLine, StandardLegends.PanLfeLegends, this);
            GenericStorage track;
            if (!Options.Options.IsControlRoomCoreFamily)
            {
                track = new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection);
            }
            else
            {
                track = new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.Simple, false);
            }

            // The grouping comes from the interface method with the Normal purpose. The
            // constructor and any later rebuild therefore go through the same builder.
            SetFunctions(generic, track, ((IHasReplaceableGenericGrouping)this).BuildGenericGrouping(GenericGroupingPurpose.Normal));
        }

        /// <summary>
        /// Any purpose other than FormatLockable falls through to the offset relative master/slave
        /// grouping.
        /// </summary>
        GenericGrouping IHasReplaceableGenericGrouping.BuildGenericGrouping(GenericGroupingPurpose purpose)
        {
            if (purpose == GenericGroupingPurpose.FormatLockable)
            {
                return FormatLockableGroupingBuilder.BuildFormatLockedGrouping(this);
            }

            return new OffsetRelativeMasterSlaveGenericGrouping(this);
        }
    }
}

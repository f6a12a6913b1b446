/*
 * An LFE gain control runs from -10000 to 10 and starts at -10000, the bottom of its range. Its
 * grouping can be rebuilt for a given purpose: the constructor uses the default RelativeLevel
 * purpose, and FormatLock swaps in a format-locked grouping.
 */
namespace AudioServer.Common
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.AudioServer.Common.ProcessingBlockLib;

    using PRIRORA.GenericFunctionLib;

    using PanParameter = PRIRORA.AudioServer.Common.AudioUtils.PanParameter;

    using static PRIRORA.NetworkTypes.DisplayAs;

    using static PRIRORA.DisplayUtils.StandardLegends;

    internal class ViewDesigner : DatabaseService, IHasReplaceableGenericGrouping
    {
        private static readonly RealValueEventArgs Initial = new RealValueEventArgs(-10000);

        /// <summary>
        /// The sixth base argument is -85 here, where the other pan controls pass NaN.
        /// </summary>
        public ViewDesigner(string name, AssignerRegularity regularity, int primaryIndex, int secondaryIndex, PanSection panSection)
            : base(
                  panSection,
                  PanParameter.LfeGain,
                  Initial,
                  minimumRealValue: -10000d,
                  maximumRealValue: 10d,
                  -85d,
                  double.NaN)
        {
            // The knob uses the LFE gain display and legends, and its lockout is bound to this
            // function.
            var knob = new KnobGenericAssignerFunction(name, regularity, primaryIndex, secondaryIndex, LfeGainKnob, PanLfeLegends, this, displayAsFeedback: false)
            {
                Lockout = new LockoutProperties(this)
            };

            // Memento file storage is used for the control-room core family and offset snapshot
            // storage otherwise.
            GenericStorage genericStorage = Options.Options.IsControlRoomCoreFamily ? (GenericStorage)new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.GlobalNonOrientation) : new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection);

            this.SetFunctions(knob, genericStorage, this.BuildGenericGrouping());
        }

        /// <summary>
        /// FormatLock gets the builder's format-locked grouping. Any other purpose, including the
        /// default, gets an offset relative master-slave grouping on this function.
        /// </summary>
        public GenericGrouping BuildGenericGrouping(GenericGroupingPurpose groupingPurpose = GenericGroupingPurpose.RelativeLevel)
        {
            return groupingPurpose == GenericGroupingPurpose.FormatLock ? FormatLockableGroupingBuilder.BuildFormatLockedGrouping(this) : new OffsetRelativeMasterSlaveGenericGrouping(this);
        }
    }
}

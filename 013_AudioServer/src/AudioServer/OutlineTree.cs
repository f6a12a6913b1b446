/*
 * Defines the feedback control for the DiskStream block. The control is a linear knob from −90 to
 * 90, displayed as a percentage, that starts at −70.8. Its value is kept in the owner's
 * AutoSection with offset snapshot storage and offset-relative master/slave grouping. Each
 * hardware update calls DiskStream.UpdateFeedback. That method divides the value by 100 and writes
 * it to the DSP process as feedback, giving a range from −0.9 to 0.9.
 */
#region Using directives

using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

#endregion

// ReSharper disable once CheckNamespace

namespace AudioServer
{
    internal class OutlineTree : RealGenericFunction
    {
        private DiskStream block;

        /// <summary>
        /// The default of −70.8 becomes a DSP feedback of −0.708 in UpdateFeedback.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(-70.8);

        public OutlineTree(string name, int regular, AssignerRegularity regularity, int subIndex,
            DiskStream owner)
            : base(defaultValue, -90, 90, double.NaN, double.NaN, false)
        {
            block = owner;
            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, subIndex,
                             DisplayAs.DisplayAsPercent, StandardLegends.FeedbackLegends, this, false, ScaleType.Linear, double.NaN,
                             double.NaN, 1.0, DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent,
                             false, false, 1d),
                new OffsetRealSnapshotStorageGenericStorage(this, owner.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private void Configure()
        {
            // No configuration
        }

        protected override void UpdateHardware()
        {
            DiskStream.TraceLog.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                "FlangerBandsplitFeedbackFunction: Update Hardware called with value {0}", CurrentRealValue);
            // The owner writes nothing while its DSP process is null.
            block.UpdateFeedback();
        }
    }
}

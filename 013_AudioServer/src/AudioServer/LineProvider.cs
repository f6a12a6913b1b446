/*
 * Defines a feedback knob for the AddinContext block. The knob is linear from −90 to 90, is
 * displayed as a percentage, and starts at 70.8. Its value is kept in the owner's AutoSection with
 * offset snapshot storage and uses offset-relative master/slave grouping. Each hardware update
 * logs the value and calls the owner's IncreaseProcess, which must read the current value back
 * itself.
 */
#region Using directives

using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

#endregion

// ReSharper disable once CheckNamespace

namespace AudioServer
{
    internal class LineProvider : RealGenericFunction
    {
        private AddinContext block;

        /// <summary>
        /// This default is positive, while the band-split feedback control in OutlineTree starts at
        /// −70.8.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(70.8);

        public LineProvider(string name, int regular, AssignerRegularity regularity, int subIndex,
            AddinContext owner)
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
            AddinContext.sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                "FlangerClassicFeedbackFunction: Update Hardware called with value {0}", CurrentRealValue);
            // No value is passed, so the owner has to read CurrentRealValue from this function.
            block.IncreaseProcess();
        }
    }
}

/*
 * Defines the curve-shape selector for the AddinContext block. The selector is an enum function
 * over FlangerClassicCurve that starts at Triangle. Its choice is held in the owner's AutoSection
 * snapshot storage and follows master/slave linking. Each time the hardware must be refreshed, it
 * logs the selected value and calls the owner's UpdateConfig. The owner then reads the current
 * curve back itself, since no value is passed along.
 */
#region Using directives

using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

#endregion

// ReSharper disable once CheckNamespace

namespace AudioServer
{
    internal class FlangerClassicCurveFunction: EnumGenericFunction<FlangerClassicCurve>
    {
        private AddinContext block;

        private const FlangerClassicCurve DefaultCurve = FlangerClassicCurve.Triangle;
        /// <summary>
        /// The default event args are built once from DefaultCurve and shared by every instance as
        /// the initial value.
        /// </summary>
        private static readonly EnumValueEventArgs<FlangerClassicCurve> defaultValue = EnumValueEventArgs<FlangerClassicCurve>.GetEnumValueEventArgs(DefaultCurve);
        private static readonly string[] legends = { "Crv", "Curve" };

        public FlangerClassicCurveFunction(string name, int regular, AssignerRegularity regularity,
            int subIndex, AddinContext owner)
            : base(defaultValue, null, false)
        {
            block = owner;
            SetFunctions(new EnumGenericAssignerFunction<FlangerClassicCurve>(name, regularity, regular,
                             subIndex, legends, this, DisplayAs.DisplayAsEnum),
                new SnapshotStorageGenericStorage(this, owner.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        private void Configure()
        {
            // No configuration
        }

        protected override void UpdateHardware()
        {
            AddinContext.sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                "FlangerClassicCurveFunction: Update Hardware called with value {0}", CurrentEnumValue.EnumValue);
            // No value is passed, so the owner must read CurrentEnumValue back from this function.
            block.UpdateConfig();
        }
    }
}

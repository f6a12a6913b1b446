/*
 * Holds the tracked gain for one gain-compensation section. Positive infinity means not tracking,
 * and any other value is the control value captured when tracking began. It registers as a linear
 * gain knob with showfile storage and linked master/slave grouping. Each hardware update asks the
 * owning ReferenceLoader to recompute the compensation and then to refresh the share LED, in that
 * order.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class DomainQueue : RealGenericFunction
    {
        private const double NotTracking = double.PositiveInfinity;

        private static readonly RealValueEventArgs notTrackingValue = new RealValueEventArgs(NotTracking);
        private static readonly RealValueEventArgs initialValue = notTrackingValue;

        private readonly ReferenceLoader section;

        /// <summary>
        /// The upper limit is NotTracking itself, so the infinite sentinel remains a legal value,
        /// and the function starts out not tracking.
        /// </summary>
        public DomainQueue(string name, AssignerRegularity regularity, int sectionIndex, int index, ReferenceLoader section)
            : base(initialValue, double.MinValue, NotTracking, double.NaN, double.NaN, false)
        {
            this.section = section;
            SetFunctions(
                new KnobGenericAssignerFunction(
                    name,
                    regularity,
                    sectionIndex,
                    index,
                    DisplayAs.DisplayAsGain,
                    new[] { "TrkG" },
                    this,
                    false,
                    ScaleType.Linear,
                    double.NaN,
                    double.NaN,
                    1,
                    DisplayUnits.DisplayUnitsUnknown,
                    KnobGenericAssignerFunction.LinkBehaviour.Auto),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.PathProcessing),
                new LinkToMasterSlaveGenericGrouping(this));

            GenericAssignerFunction.SetInputValidity(InputValidity.InputValid, true);
        }
        public bool ExitDockingPane()
        {
            return CurrentRealValue.RealValue != NotTracking;
        }

        public void AllocateControl()
        {
            SetValue(notTrackingValue, false, FunctionNewValueOrigin.Unknown);
        }

        public bool DisableServer(out double value)
        {
            value = CurrentRealValue.RealValue;
            // Makes the same test as ExitDockingPane but also hands back the raw value, so
            // ExitPackage reads the current value only once.
            return value != double.PositiveInfinity;
        }

        protected override void UpdateHardware()
        {
            ReferenceLoader.nameToken.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                "{0}: UpdateHardware({1})", this, CurrentRealValue);

            // Compensation is recomputed from the new tracked value before InsertControl sets the
            // share LED from whether tracking is active.
            section.ExitPackage();

            section.InsertControl();
        }
    }
}

/*
 * Two control functions. SolutionFactory is a real-valued level with default 94.0 and range
 * 0.0–140.0 on a linear knob, and it forwards each hardware update to its FenledexMeterBlock.
 * DomainConverter is a display-only string function that shows a QueueStream's long and short type
 * names.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{

    internal class SolutionFactory : RealGenericFunction
    {
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(94.0);
        private static readonly string[] legends =
            {
                "CbLv",
                "CalibLvl",
                "Calib Lvl",
                "Calib Level"
            };
        private readonly FenledexMeterBlock provider;

        public SolutionFactory(string functionName, int ownerIndex, AssignerRegularity regularity,
            int ownerId, FenledexMeterBlock directoryProvider)
            : base(defaultValue, 0.0, 140.0)
        {
            this.provider = directoryProvider;

            // The snapshot storage is tied to directoryProvider.AutoSection, so the provider must
            // be non-null here. Storage and relative grouping both use the offset variants.
            SetFunctions(new KnobGenericAssignerFunction(functionName, regularity, ownerIndex,
                ownerId, DisplayAs.DisplayAsFenledex, legends, this,
                scale: ScaleType.Linear, travelMultiplier: 1.0, displayUnits: DisplayUnits.DisplayUnitsUnknown),
                new OffsetRealSnapshotStorageGenericStorage(this, directoryProvider.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private void CloseIcon()
        {
        }

        protected override void UpdateHardware()
        {
            FenledexMeterBlock.TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                "FenledexMeterAutoCalibrationLevelFunction: Update Hardware called with value {0}",
                CurrentRealValue.RealValue);
            // Only notifies the provider. The current value is traced above but not passed in this
            // call.
            provider.UpdateAutoCalibrationLevel();
        }
    }

    internal class DomainConverter : DisableableAssignerFunction
    {
        private static readonly string[] legends =
            {
                "Type"
            };

        public DomainConverter(string functionName, AssignerRegularity regularity,
            int ownerIndex, int ownerId, QueueStream site)
            : base(functionName, regularity, ownerIndex, ownerId, DisplayAs.DisplayAsString, null, InputValidity.InputValid,
                OutputValidity.OutputValid)
        {
            SetInputValidity(InputValidity.InputValid, true);
            AddLegends(legends);
            RebuildPane(site);
        }

        /// <summary>
        /// Incoming values are ignored. The displayed text changes only through RebuildPane.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }

        /// <summary>
        /// Sends TypeName first, then ShortTypeName. The constructor makes the only call shown, so
        /// the display updates only when a caller invokes this again.
        /// </summary>
        public void RebuildPane(QueueStream site)
        {
            var list = new System.Collections.Generic.List<string> {site.TypeName, site.ShortTypeName};
            SendToDisplays(new StringListValueEventArgs(list));
        }
    }
}

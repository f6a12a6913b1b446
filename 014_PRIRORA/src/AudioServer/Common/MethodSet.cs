/*
 * Abstract base for a pan control whose value limits another pan parameter. It builds its own
 * knob, storage and link-to-master grouping. Whenever its value is applied or its enabled state
 * changes, it asks the limited parameter's function to refresh its outputs, so that function's
 * PackageStack.LimitOutputValue rereads this function's current value. For example, the bottom-top
 * control limits Height, and the Height control lists BottomTop as its limiting parameter.
 */
namespace AudioServer.Common
{
    using System.Diagnostics;

    using PRIRORA.NetworkTypes;

    using PRIRORA.AudioServer.Common.ProcessingBlockLib;

    using PRIRORA.GenericFunctionLib;

    using PRIRORA.Severity;

    using PanParameter = PRIRORA.AudioServer.Common.AudioUtils.PanParameter;

    internal abstract class MethodSet : DatabaseService
    {
        private static readonly SeverityTraceSource PanLimitingFunctionTraceSource = new SeverityTraceSource("PanLimitingFunction", SourceLevels.Warning);

        /// <summary>
        /// The parameter whose function is refreshed after each change to this one.
        /// </summary>
        private readonly PanParameter limitedParameter;

        protected MethodSet(string name, AssignerRegularity regularity, int primaryIndex, int secondaryIndex, string[] legends, PanSection panSection, RealValueEventArgs initValue, double minimumValue, double maximumValue, DisplayAs displayAs, PanParameter panParameter, PanParameter limitedParameter, bool displayAsFeedback = false)
            : base(
                panSection,
                panParameter,
                initValue,
                minimumValue,
                maximumValue,
                double.NaN,
                double.NaN)
        {
            this.limitedParameter = limitedParameter;

            var knob = new KnobGenericAssignerFunction(name, regularity, primaryIndex, secondaryIndex, displayAs, legends, this, displayAsFeedback: displayAsFeedback);

            // Memento file storage is used for the control-room core family and offset snapshot
            // storage otherwise.
            GenericStorage genericStorage = Options.Options.IsControlRoomCoreFamily ? (GenericStorage)new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.GlobalNonOrientation) : new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection);
            GenericGrouping genericGrouping = new LinkToMasterSlaveGenericGrouping(this);
            this.SetFunctions(knob, genericStorage, genericGrouping);
        }

        /// <summary>
        /// The refresh is skipped while this function is disabled, and it runs before the base
        /// handling of the applied value.
        /// </summary>
        protected override void NewValueApplied()
        {
            if (this.PanFunctionHelper.FunctionEnabled)
            {
                this.RefreshLimitedFunction();
            }

            base.NewValueApplied();
        }

        private void RefreshLimitedFunction()
        {
            // Only a PackageStack can be refreshed. If the limited parameter has no function, or
            // its function is some other type, nothing happens.
            var panFunc = this.PanFunctionHelper.PanSection.GetPanningFunction(this.limitedParameter) as PackageStack;
            if (panFunc != null)
            {
                var grouping = panFunc.GenericGrouping as MasterSlaveGenericGrouping;
                if (grouping != null)
                {
                    // A limited function with any master is not refreshed here. Only one with no
                    // masters gets RefreshOutputs.
                    if (grouping.GetMasterFunctions().Count == 0)
                    {
                        panFunc.RefreshOutputs();
                    }
                }
                else
                {
                    ((TraceSource)PanLimitingFunctionTraceSource).TraceEvent(TraceEventType.Error, 0, "pan function {0}'s grouping isn't MasterSlaveGenericGrouping", panFunc);
                }
            }
        }

        /// <summary>
        /// Unlike NewValueApplied, the refresh here runs whether the function is being enabled or
        /// disabled. PackageStack applies its limit only while the limiting function is enabled, so
        /// the limited function can drop or regain the cap right away.
        /// </summary>
        protected override void UpdateOnEnableChanged(bool enabled)
        {
            base.UpdateOnEnableChanged(enabled);
            this.RefreshLimitedFunction();
        }
    }
}

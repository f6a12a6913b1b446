/*
 * Base for a pan value that caps another parameter. It builds a knob assigner that receives the
 * alternate knob flag, plus storage by product family and a link-to grouping. Whenever its value
 * is applied while enabled, or its enabled state changes, it asks the limitable function
 * registered for the limited parameter to refresh its outputs, so that function recomputes against
 * this one's current value. The refresh is skipped when the limited function's grouping has
 * masters, and an error is traced when that grouping is not master/slave.
 */
namespace AudioServer.Common
{
    using System.Diagnostics;

    using PRIRORA.Severity;

    using PRIRORA.GenericFunctionLib;

    using PRIRORA.AudioServer.Common.AudioUtils;

    using PRIRORA.NetworkTypes;

    using PRIRORA.AudioServer.Common.ProcessingBlockLib;

    using PRIRORA.DisplayUtils;

    internal abstract class PanLimitingFunction : PanningRealGenericFunction
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("PanLimitingFunction", SourceLevels.Warning);

        /// <summary>
        /// The parameter whose function this one caps, for example Width for left/right and Depth
        /// for front/rear.
        /// </summary>
        private readonly PanParameter limitedParameter;

        protected PanLimitingFunction(string name, AssignerRegularity regularity, int regular, int functionNumber,
            string[] legends, PanSection panSection, RealValueEventArgs initValue, double minValue, double maxValue,
            DisplayAs displayAs, PanParameter panParameter, PanParameter limitedParameter, bool alternateKnobBehaviour = false)
            : base(panSection, panParameter, initValue, minValue, maxValue)
        {
            this.limitedParameter = limitedParameter;

            // The remaining optional arguments are spelled out only so that alternateKnobBehaviour
            // can be passed as the last argument.
            var generic = new KnobGenericAssignerFunction(name, regularity, regular, functionNumber, displayAs, legends, this,
                false, default(ScaleType), double.NaN, double.NaN, 1, DisplayUnits.Standard, default(KnobGenericAssignerFunction.LinkBehaviour), false, alternateKnobBehaviour);
            GenericStorage track;
            if (!Options.Options.IsControlRoomCoreFamily)
            {
                track = new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection);
            }
            else
            {
                track = new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.Simple, false);
            }

            SetFunctions(generic, track, new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void NewValueApplied()
        {
            // While this function is disabled, the limitable side skips it, so a new value here
            // cannot change that side's output. The disable itself already triggered a refresh
            // through UpdateOnEnableChanged.
            if (PanFunctionHelper.FunctionEnabled)
            {
                //update the pan if this becomes the current pan function
                RefreshLimitedFunction();
            }
        }

        private void RefreshLimitedFunction()
        {
            // If no function is registered for the limited parameter, or it is not a
            // PanLimitableFunction, there is nothing to refresh.
            var panFunction = PanFunctionHelper.PanSection.GetPanningFunction(limitedParameter) as PanLimitableFunction;
            if (panFunction != null)
            {
                var group = panFunction.GenericGrouping as MasterSlaveGenericGrouping;
                if (group != null)
                {
                    //only update if there are no master functions; otherwise the update is handled by the master functions themselves.
                    if (group.GetMasterFunctions().Count == 0)
                    {
                        panFunction.RefreshOutputs();
                    }                    
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "pan function {0}'s grouping isn't MasterSlaveGenericGrouping", panFunction);
                }
            }
        }

        /// <summary>
        /// The refresh runs whether the function was enabled or disabled, so the cap appears or
        /// disappears on the limited function's output right away.
        /// </summary>
        protected override void UpdateOnEnableChanged(bool enabled)
        {
            base.UpdateOnEnableChanged(enabled);
            RefreshLimitedFunction();
        }
    }
}

/*
 * Base for pan parameters that cap a limitable parameter in the same pan section, such as
 * left/right capping width. When this function is enabled and a new value is applied, or when its
 * enabled state changes, it asks the limitable function to refresh its outputs. That refresh makes
 * the limitable function run its limit again against the new value. The refresh is skipped while
 * the limitable function has any master.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using Options;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    abstract class PanLimitingFunction : PanningRealGenericFunction
    {
        private readonly PanParameter m_limitableFunctionPanParameter;
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(nameof(PanLimitingFunction), SourceLevels.Warning);

        protected PanLimitingFunction(string name, AssignerRegularity regularity, int regular, int index, IReadOnlyList<string> legends, PanSection panSection, RealValueEventArgs initValue, double minValue, double maxValue,
                             DisplayAs displayAs, PanParameter panParameter, PanParameter limitableFunctionPanParameter, bool topDownVerticalTravel = false)
            : base(panSection, panParameter,
                  initValue, minValue, maxValue, double.NaN, double.NaN)
        {
            m_limitableFunctionPanParameter = limitableFunctionPanParameter;

            // The knob is given linear scaling, independent link behaviour and the caller's
            // topDownVerticalTravel flag.
            var assignerFunction = new KnobGenericAssignerFunction(name, regularity, regular, index, displayAs,
                legends.ToArray(), this, false, ScaleType.Linear, double.NaN, double.NaN, 1.0, DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent, false, topDownVerticalTravel);

            GenericStorage storage;
            if (!Options.Options.IsControlRoomCoreFamily)
            {
                storage = new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection);
            }
            else
            {
                storage = new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.Panning);
            }

            SetFunctions(assignerFunction,
                         storage,
                         new LinkToMasterSlaveGenericGrouping(this)
                         );
        }

        protected override void NewValueApplied()
        {
            if (PanFunctionHelper.FunctionEnabled)
            {
                ReapplyLimitableFunctionDesiredValue();
            }
        }

        private void ReapplyLimitableFunctionDesiredValue()
        {
            // If the function found for the parameter is not a PanLimitableFunction, nothing
            // happens.
            var limitableFunction = PanFunctionHelper.PanSection.GetPanningFunction(m_limitableFunctionPanParameter) as PanLimitableFunction;
            if (limitableFunction != null)
            {
                // Avoid on startup time (when groups not set up nor snapshot loaded yet)
                var groupingAwareMasterSlaveGenericGrouping = limitableFunction.GenericGrouping as MasterSlaveGenericGrouping;
                // A grouping that is not master/slave is logged as an error, and nothing is
                // refreshed.
                if (groupingAwareMasterSlaveGenericGrouping != null)
                {
                    var masters = groupingAwareMasterSlaveGenericGrouping.GetMasterFunctions();
                    // With one master the count is 1 and nothing is refreshed; the limitable
                    // function is refreshed here only when it has no masters.
                    if (masters.Count == 0)
                    {
                        limitableFunction.RefreshOutputs();
                    }
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "pan function {0}'s grouping isn't MasterSlaveGenericGrouping", limitableFunction);
                }
            }
        }

        protected override void UpdateOnEnableChanged(bool enabled)
        {
            base.UpdateOnEnableChanged(enabled);
            // Unlike NewValueApplied, this refresh runs on both enabling and disabling, after the
            // base has handled the change. The limitable function reads this function's enabled
            // state, so the refresh lets it drop or regain its cap.
            ReapplyLimitableFunctionDesiredValue();
        }
    }
}

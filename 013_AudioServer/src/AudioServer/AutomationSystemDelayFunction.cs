/*
 * Exposes an automation delay from 0 to 10 as a linear knob shown in frames with a step of 1.0,
 * stored with the showfile's dynamic automation data. When the value changes, UpdateHardware only
 * raises DelayChanged, so each subscriber must read the new value from the function itself.
 */
using PRIRORA.AudioServer.Automation.GenericFunctions;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class AutomationSystemDelayFunction : IntRealGenericFunction
    {
        private const int MinimumDelay = 0;
        private const int MaximumDelay = 10;
        /// <summary>
        /// Equal to MinimumDelay, and the base call seeds the start value from MinimumDelay, so
        /// both give 0.
        /// </summary>
        public const int DefaultDelay = 0;

        public AutomationSystemDelayFunction(string functionName, AssignerRegularity regularity, int regular, int index,
                                       string[] legends)
            : base(new RealValueEventArgs(MinimumDelay), MinimumDelay, MaximumDelay, double.NaN, double.NaN, false)
        {
            SetFunctions(new KnobGenericAssignerFunction(functionName, regularity, regular, index,
                                                         DisplayAs.DisplayAsDelay, legends, this, false, ScaleType.Linear, double.NaN, double.NaN,
                                                         1.0, DisplayUnits.DisplayUnitsFrames, KnobGenericAssignerFunction.LinkBehaviour.Independent, false, false, 1.0),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.DynamicAutomation), new NoGenericGrouping(this));
        }

        public event System.EventHandler DelayChanged;

        private void OnDelayChanged()
        {
            // The null-conditional call makes a change with no subscribers a no-op.
            DelayChanged?.Invoke(this, System.EventArgs.Empty);
        }

        protected override void UpdateHardware()
        {
            OnDelayChanged();
        }
    }
}

/*
 * Links real-valued pan controls to a pan section. Range, initial, reset and reference values go
 * to the base, and a helper created in the constructor registers the function under its parameter.
 * Each hardware update is traced and forwarded through the helper to the section. Enable changes
 * from the interface are routed to a protected virtual method that does nothing here, which the
 * limiting function overrides.
 */
namespace AudioServer.Common
{
    using PRIRORA.GenericFunctionLib;

    using PRIRORA.AudioServer.Common.ProcessingBlockLib;

    using PRIRORA.AudioServer.Common.AudioUtils;

    using PRIRORA.NetworkTypes;

    using System.Diagnostics;

    internal abstract class PanningRealGenericFunction : RealGenericFunction, IPanningGenericFunction
    {
        protected readonly PanGenericFunctionHelper panFunctionHelper;

        /// <summary>
        /// resetValue and referenceValue default to NaN when the caller gives none. The LFE
        /// function, for example, passes -85 as its reset value.
        /// </summary>
        protected PanningRealGenericFunction(PanSection panSection, PanParameter panParameter, RealValueEventArgs initValue,
            double minValue, double maxValue, double resetValue = double.NaN, double referenceValue = double.NaN)
            : base(initValue, minValue, maxValue, resetValue, referenceValue)
        {
            panFunctionHelper = new PanGenericFunctionHelper(panSection, this, panParameter);
        }

        GenericFunction IPanningGenericFunction.AsGenericFunction
        {
            get { return this; }
        }

        /// <summary>
        /// Public so that limitable and limiting functions can read another function's enabled
        /// state through it.
        /// </summary>
        public PanGenericFunctionHelper PanFunctionHelper
        {
            get { return panFunctionHelper; }
        }

        protected override void UpdateHardware()
        {
            PanProcessingBlock.Trace.TraceEvent(TraceEventType.Verbose,
                0, "PanningRealGenericFunction {0}: Update Hardware called with value {1}",
                panFunctionHelper.PanParameter, CurrentRealValue);

            panFunctionHelper.HandleUpdateHardware();
        }

        void IPanningGenericFunction.UpdateOnEnableChanged(bool enabled)
        {
            UpdateOnEnableChanged(enabled);
        }

        /// <summary>
        /// The limiting function overrides this to refresh the parameter it caps.
        /// </summary>
        protected virtual void UpdateOnEnableChanged(bool enabled) { }
    }
}

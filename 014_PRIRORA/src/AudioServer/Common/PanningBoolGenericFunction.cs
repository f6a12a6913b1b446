/*
 * Links boolean pan controls to a pan section. The constructor creates a helper, which registers
 * the function under its parameter. Each hardware update is traced and handed to the helper, which
 * asks the section to update that parameter. Enable changes arrive through the interface but have
 * no effect here.
 */
namespace AudioServer.Common
{
    using System.Diagnostics;

    using PRIRORA.GenericFunctionLib;

    using PRIRORA.AudioServer.Common.ProcessingBlockLib;

    using PRIRORA.AudioServer.Common.AudioUtils;

    using PRIRORA.NetworkTypes;

    internal abstract class PanningBoolGenericFunction : BoolGenericFunction, IPanningGenericFunction
    {
        /// <summary>
        /// Created once in the constructor. Creating it is what registers this function with the
        /// pan section.
        /// </summary>
        protected readonly PanGenericFunctionHelper panFunctionHelper;

        protected PanningBoolGenericFunction(PanSection panSection, PanParameter panParameter, BoolValueEventArgs initValue)
            : base(initValue, false)
        {
            panFunctionHelper = new PanGenericFunctionHelper(panSection, this, panParameter);
        }

        GenericFunction IPanningGenericFunction.AsGenericFunction
        {
            get { return this; }
        }

        PanGenericFunctionHelper IPanningGenericFunction.PanFunctionHelper
        {
            get { return panFunctionHelper; }
        }

        protected override void UpdateHardware()
        {
            PanProcessingBlock.Trace.TraceEvent(TraceEventType.Verbose,
                0, "PanningBoolGenericFunction {0}: Update Hardware called with value {1}",
                panFunctionHelper.PanParameter, CurrentBoolValue);

            panFunctionHelper.HandleUpdateHardware();
        }

        void IPanningGenericFunction.UpdateOnEnableChanged(bool enabled)
        {
            // nothing to do
        }
    }
}

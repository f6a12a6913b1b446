/*
 * Creates Dante signal-overload flag parameters that report to the shared overload listener
 * registry. Each parameter resets a latched overload through the slot updater, using its handler's
 * meter slot number.
 */
using PRIRORA.IODevice.Behaviours;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.Metering;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    public sealed class SignalOverloadFlagParameterFactory : ParameterFactory
    {
        public SignalOverloadFlagParameterFactory()
        {
        }

        public Control.SignalOverloadFlagDeviceParameter Build(ParameterContext context)
        {
            // Null behaviours are passed, which the override below never reads.
            return Build(context, null) as Control.SignalOverloadFlagDeviceParameter;
        }

        protected override DeviceParameter Build(ParameterContext context, object[] behaviours)
        {
            return new DanteSignalOverloadFlagDeviceParameter(context, TempestDante.Metering.SignalOverloadListenerRegistry.Instance)
            {
                ResetLatchedOverloadCallback = handler => SlotUpdater.Instance.ResetLatchedOverload(handler.MeterSlotNumber)
            };
        }
    }
}

/*
 * Creates a meter-slot device parameter bound to the given context; the behaviours passed to Build
 * are not read.
 */
using PRIRORA.IODevice.Behaviours;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    public sealed class MeterSlotParameterFactory : ParameterFactory
    {
        internal MeterSlotParameterFactory()
        {
        }

        protected override DeviceParameter Build(ParameterContext context, object[] behaviours)
        {
            return new Control.MeterSlotDeviceParameter(context);
        }
    }
}

/*
 * Creates serial integer device parameters, naming each from the first
 * SerialParameterNameAttribute among the behaviours, or leaving the name null when there is none.
 */
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    public sealed class IntSerialParameterFactory : ParameterFactory
    {
        internal IntSerialParameterFactory()
        {
        }

        protected override DeviceParameter Build(ParameterContext context, object[] behaviours)
        {
            var nameAttribute = behaviours.OfType<SerialParameterNameAttribute>().FirstOrDefault();
            string parameterName = null;
            if (nameAttribute != null)
            {
                var deviceIO = context.Host as DeviceIO;
                // The hosting DeviceIO's number selects the name, so IO number 2 gets
                // GetParameterName(2); a host that is not a DeviceIO is treated as number 0.
                parameterName = nameAttribute.GetParameterName(deviceIO?.Number ?? 0);
            }

            return new Control.IntSerialDeviceParameter(context, parameterName);
        }
    }
}

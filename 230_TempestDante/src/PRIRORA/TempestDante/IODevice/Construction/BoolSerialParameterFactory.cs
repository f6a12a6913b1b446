/*
 * Builds a BoolSerialDeviceParameter from the behaviour attributes attached to a parameter. The
 * first SerialParameterNameAttribute supplies the serial name, which is derived from the host's IO
 * number. The first StringBoolStateValuesAttribute supplies the strings used for true and false.
 * Any attribute that is absent leaves its value null.
 */
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    public sealed class BoolSerialParameterFactory : ParameterFactory
    {
        /// <summary>
        /// The internal constructor keeps creation inside this assembly.
        /// </summary>
        internal BoolSerialParameterFactory() { }

        protected override DeviceParameter Build(ParameterContext context, object[] behaviours)
        {
            var serialParameter = behaviours.OfType<SerialParameterNameAttribute>().FirstOrDefault();
            var stringBool = behaviours.OfType<StringBoolStateValuesAttribute>().FirstOrDefault();

            string parameterName = null;
            if (serialParameter != null)
            {
                // A host that is not a DeviceIO has no number to offer, so the name is derived
                // from 0.
                parameterName = serialParameter.GetParameterName(((context.Host as DeviceIO)?.Number)??0);
            }

            string trueValue = null, falseValue = null;
            if (stringBool != null)
            {
                trueValue = stringBool.TrueValue;
                falseValue = stringBool.FalseValue;
            }

            return new BoolSerialDeviceParameter(
                context,
                parameterName,
                trueValue,
                falseValue);
        }
    }
}

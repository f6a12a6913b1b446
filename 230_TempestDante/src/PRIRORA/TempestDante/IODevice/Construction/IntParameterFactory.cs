/*
 * Creates integer device parameters whose allowed values and default come from the first
 * IntegerSetAttribute among the behaviours, when one is present.
 */
using System.Linq;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    public sealed class IntParameterFactory : ParameterFactory
    {
        internal IntParameterFactory()
        {
        }

        protected override DeviceParameter Build(ParameterContext context, object[] behaviours)
        {
            var setAttribute = behaviours.OfType<WelveZo.IntegerSetAttribute>().FirstOrDefault();
            // With no IntegerSetAttribute, both the value set and the default stay null and are
            // passed to the parameter as null.
            var setValues = setAttribute?.Ints;
            var defaultValue = setAttribute?.DefaultInt;

            return new Control.IntDeviceParameter(context, setValues, defaultValue);
        }
    }
}

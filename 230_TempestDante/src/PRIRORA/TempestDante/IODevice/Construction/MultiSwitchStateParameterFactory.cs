/*
 * Creates multi-switch state parameters whose macro fire state comes from the first
 * SwitchMacroAttribute among the behaviours.
 */
using System.Linq;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.JalveVik.Annotations;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    public sealed class MultiSwitchStateParameterFactory : ParameterFactory
    {
        internal MultiSwitchStateParameterFactory()
        {
        }

        protected override DeviceParameter Build(ParameterContext context, object[] behaviours)
        {
            var macroAttribute = behaviours.OfType<SwitchMacroAttribute>().FirstOrDefault();
            // No SwitchMacroAttribute means a macro fire state of false, not an error.
            bool macroFireState = macroAttribute != null && macroAttribute.MacroFireState;

            return new Control.MultiSwitchStateDeviceParameter(context, macroFireState);
        }
    }
}

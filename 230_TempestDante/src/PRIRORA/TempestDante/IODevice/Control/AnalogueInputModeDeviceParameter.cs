/*
 * Defines an enum-valued device parameter for AnalogueInputMode. The nested factory builds one
 * from a ParameterContext, and BuildNetParameter wraps the parameter in an EnumParameter under its
 * own Name.
 */
using PRIRORA.WelveZo;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.TempestDante.IODevice.Construction;

// ReSharper disable once CheckNamespace
namespace PRIRORA.TempestDante.IODevice.Control
{
    public sealed class AnalogueInputModeDeviceParameter : EnumDeviceParameter<AnalogueInputMode>
    {
        public AnalogueInputModeDeviceParameter(ParameterContext context) : base(context)
        {
        }

        public override void BuildNetParameter()
        {
            NetParameter = new EnumParameter<AnalogueInputMode>(Name, this);
        }

        public sealed class ParameterFactory : EnumParameterFactory<AnalogueInputMode>
        {
            /// <summary>
            /// The behaviours array is not read, so every context produces the same parameter type.
            /// </summary>
            protected override DeviceParameter Build(ParameterContext context, object[] behaviours)
            {
                return new AnalogueInputModeDeviceParameter(context);
            }
        }
    }
}

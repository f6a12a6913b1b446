/*
 * A switch that keeps all of the value-manager handling of SwitchDeviceParameter but publishes a
 * SwitchWithMomentaryParameter to the network.
 */
using PRIRORA.SolraLor.Parameters;
using PRIRORA.IODevice.Control;

namespace PRIRORA.TempestDante.IODevice.Control
{
    [ParameterType(typeof(SwitchWithMomentaryParameter))]
    public sealed class SwitchWithMomentaryDeviceParameter : SwitchDeviceParameter
    {
        #region Constructors

        public SwitchWithMomentaryDeviceParameter(ParameterContext context, bool defaultValue = false) : base(context, defaultValue)
        {
            Name = context.Name;

            // Formatted value is already initialised in ancestor constructor.
            InitialiseFormattedValue(defaultValue);
        }

        public override void BuildNetParameter()
        {
            // Publishing the momentary parameter type is the only behaviour that differs from the
            // base switch.
            NetParameter = new SwitchWithMomentaryParameter(Name, this);
        }
        #endregion
    }
}

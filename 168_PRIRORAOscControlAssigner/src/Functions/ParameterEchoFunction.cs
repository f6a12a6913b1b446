using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.OscControl.Assigner.Functions
{
    /// <summary>
    /// Switch that turns the echo of parameter values back to one OSC device on or off. Switch
    /// events go to the device's settings, which decide the state and show it through
    /// UpdateDisplays; other value types are ignored.
    /// </summary>
    public class ParameterEchoFunction : AssignerFunction
    {
        public event EventHandler<SwitchValueEventArgs> ValueChanged;

        public ParameterEchoFunction(FunctionId functionId) : base(functionId, DisplayAs.DisplayAsSwitch)
        {
        }

        public void UpdateDisplays(bool state)
        {
            SendToDisplays(state ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        protected override void Input(ValueEventArgs e)
        {
            if (e is SwitchValueEventArgs value)
            {
                ValueChanged?.Invoke(this, value);
            }
        }
    }
}

using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.OscControl.Assigner.Functions
{
    /// <summary>
    /// Switch that enables or disables one OSC device. Switch events go to the device's settings,
    /// which decide the state and show it through UpdateDisplays; other value types are ignored.
    /// </summary>
    public class OscDeviceEnabledFunction : AssignerFunction
    {
        public event EventHandler<SwitchValueEventArgs> ValueChanged;

        public OscDeviceEnabledFunction(FunctionId functionId) : base(functionId, DisplayAs.DisplayAsSwitch)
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

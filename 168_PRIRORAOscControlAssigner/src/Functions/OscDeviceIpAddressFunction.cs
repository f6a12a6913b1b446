using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.OscControl.Assigner.Functions
{
    /// <summary>
    /// The IP address (or host name) of one OSC device: text entered on a display is passed to the device's settings
    /// and shown again; any other value type asserts.
    /// </summary>
    public class OscDeviceIpAddressFunction : AssignerFunction
    {
        public event EventHandler<TextValueEventArgs> ValueChanged;

        public OscDeviceIpAddressFunction(FunctionId functionId) : base(functionId, DisplayAs.DisplayAsString)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
            if (e is TextValueEventArgs value)
            {
                ValueChanged?.Invoke(this, value);
                SendToDisplays(value);
                return;
            }

            PriroraAssert.Fail(@"Invalid args: " + e);
        }
    }
}

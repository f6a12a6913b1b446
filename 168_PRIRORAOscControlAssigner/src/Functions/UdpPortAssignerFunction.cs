using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.OscControl.Assigner.Functions
{
    /// <summary>
    /// A UDP port of one OSC device. Displays show an unset port as 0, so an entered 0 unsets the
    /// port; a number outside the port range asserts and is dropped, as is any other value type.
    /// </summary>
    public class UdpPortAssignerFunction : AssignerFunction
    {
        public event EventHandler<UdpPortEventArgs> ValueChanged;

        public UdpPortAssignerFunction(FunctionId functionId) : base(functionId, DisplayAs.DisplayAsInt)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
            if (e is IntValueEventArgs value && value.IntValue >= 0 && value.IntValue <= ushort.MaxValue)
            {
                ValueChanged?.Invoke(this, new UdpPortEventArgs(value.IntValue == 0 ? (ushort?)null : (ushort)value.IntValue));
                SendToDisplays(value);
                return;
            }

            PriroraAssert.Fail(@"Invalid args: " + e);
        }
    }
}

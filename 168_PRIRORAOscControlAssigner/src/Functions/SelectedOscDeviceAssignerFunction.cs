/*
 * Defines an integer-display assigner function that raises SelectionChanged and then forwards the
 * same value to displays for each integer input, failing an assertion on any other argument type.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.OscControl.Assigner.Functions
{
    internal class SelectedOscDeviceAssignerFunction : AssignerFunction
    {
        public event EventHandler<IntValueEventArgs> SelectionChanged;

        public SelectedOscDeviceAssignerFunction(FunctionId functionId) : base(functionId, DisplayAs.DisplayAsInt
        )
        {
        }

        protected override void Input(ValueEventArgs e)
        {
            if (e is IntValueEventArgs value)
            {
                SelectionChanged?.Invoke(this, value);
                SendToDisplays(value);
                return;
            }

            // Non-integer arguments reach this assertion without raising the event or updating
            // displays.
            PriroraAssert.Fail(@"Invalid args: " + e);
        }
    }
}

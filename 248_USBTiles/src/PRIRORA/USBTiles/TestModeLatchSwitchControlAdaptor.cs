using PRIRORA.AssignerLib;
using PRIRORA.DeviceManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;


namespace PRIRORA.USBTiles
{
    /// <summary>
    /// Alternative to a normal Int tile. Since it is hard coded to display 0 or 1 surrounding the Int with a more carefully worded
    /// interface leads to fewer valid error messages in the UI editor.
    /// This wraps the LED control with a proper button control.
    /// </summary>
    public class TestModeLatchSwitchControlAdaptor : AssignerControl
    {
        readonly EventAssignerControl wrappedControl;

        public TestModeLatchSwitchControlAdaptor(string name, AssignerRegularity regularity, int regular, int index, TileTestFunction testFunction)
            : base(name, regularity, regular, index)
        {
            // The inner control is assigned to the test function here, so all switch events are
            // routed through it.
            this.wrappedControl = new EventAssignerControl(name + ".Internal", regularity, regular, index);
            Assigner.TheAssigner.Assign(wrappedControl, testFunction);
        }

        public override void Display(ValueEventArgs e)
        {
            var ledArgs = e as LedValueEventArgs;
            if (ledArgs == null)
            {
                // Only LED values are expected here; any other type is reported and then ignored.
                PriroraAssert.Assert(false, nameof(TestModeLatchSwitchControlAdaptor) + " received invalid event args.");
                return;
            }
            // Every LED status other than On counts as Off.
            var latchArgs = (ledArgs.LedStatus == LedStatus.On) ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off;
            wrappedControl.Send(latchArgs);
        }

        public override void Prepare(PrepareEventArgs e)
        {
            // Preparation is passed on to the inner control, which owns the assignment.
            wrappedControl.Prepare(e);
        }
    }
}

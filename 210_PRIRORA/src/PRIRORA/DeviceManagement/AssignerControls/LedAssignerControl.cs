using PRIRORA.AssignerLib;
using PRIRORA.DeviceManagement.IO.Leds;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DeviceManagement.AssignerControls
{
    /// <summary>
    /// An AssignerControl class the manages a LED output on a Tile.  This class choses the correct output handler
    /// [LedAssignerOutputHandler or FlashingLedAssignerOutputHandler] based on the AssignerRegularity of the associated resource.  Other than that it
    /// simply passes Assigner events on to the output handler.
    /// </summary>
    public class LedAssignerControl : AssignerControl
    {
        readonly LedAssignerOutputHandler m_OutputHandler;

        public LedAssignerControl(string name, AssignerRegularity regularity, int regular, int index, TileLed tileLed, LedAssignerOutputHandler.Flags flags = LedAssignerOutputHandler.Flags.None) : base(name, regularity, regular, index)
        {
            // Every Prepare and Display for this LED goes through this one handler, which is given
            // the LED and flags once and kept for the control's lifetime.
            m_OutputHandler = new LedAssignerOutputHandler(tileLed, flags);
        }

        public override void Prepare(PrepareEventArgs e)
        {
            // Prepare and display are passed on unchanged, so all LED behaviour lives in the
            // output handler.
            m_OutputHandler.HandlePrepare(e);
        }

        public override void Display(ValueEventArgs e)
        {
            m_OutputHandler.HandleDisplay(e);
        }
    }
}

using PRIRORA.AssignerLib;
using PRIRORA.DeviceManagement.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.DeviceManagement.AssignerControls;

// SIPQ00093274 - Added for new switch type for DW Fader Touch

public class FaderTouchAssignerControl : TileInputAssignerControl, IHandlesTileDisconnect
{
    // FaderTouchAssignerControl ignores everything except 'this is a touch' or 'this is a release'
    private bool m_FaderTouched;
        
    public FaderTouchAssignerControl(string name, AssignerRegularity regularity, int regular, int index, TileInput faderTouch)
        : base(name, regularity, regular, index, faderTouch)
    {        
    }

    public override void Prepare(PrepareEventArgs e)
    {
    }

    public override void HandleEvent(int state)
    {
        // Any positive state counts as a touch, so both press values collapse into one touch; zero
        // or negative is a release.
        if (state > 0) //This is a press, state can be 1 or 2
        {
            m_FaderTouched = true;
            Send(SwitchValueEventArgs.Press);
        }
        else
        {
            m_FaderTouched = false;
            Send(SwitchValueEventArgs.Release);
        }
    }

    public override void Display(ValueEventArgs e)
    {
        // Do nothing 
    }
        
    /// <summary>
    /// Sends a release only when a touch is still held, so a panel dropping mid-touch never leaves
    /// listeners stuck in the touched state.
    /// </summary>
    public void HandleTileDisconnect()
    {
        // If the switch is closed at the time of disconnect we open it to avoid
        // any software getting stuck thinking it is still closed
        if (m_FaderTouched)
        {
            m_FaderTouched = false;
            Send(SwitchValueEventArgs.Release);
        }
    }
}

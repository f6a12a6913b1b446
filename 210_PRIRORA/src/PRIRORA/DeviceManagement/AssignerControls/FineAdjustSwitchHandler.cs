using PRIRORA.DeviceManagement.IO;

namespace PRIRORA.DeviceManagement.AssignerControls;

/// <summary>
/// Not an actual Assigner Control - used to handle a Tile Switch for fine adjustment mode and pass it on to the canonical
/// control device.
/// </summary>
public class FineAdjustSwitchHandler:IHandlesTileSwitchState
{
    readonly ISupportsFineAdjust m_FineAdjustable;

    public FineAdjustSwitchHandler(ISupportsFineAdjust fineAdjustable)
    {
        m_FineAdjustable = fineAdjustable;
    }

    void IHandlesTileSwitchState.HandleSwitchState(int state)
    {
        // Any non-zero switch state turns fine mode on; only zero turns it off.
        m_FineAdjustable.SetFineMode(state != 0);
    }
}

/*
 * Receives prepare data first, then values to show, with optional control-touch timing.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.DeviceManagement.AssignerControls
{
    public interface IDisplayer
    {
        void RequestPrepare(PrepareEventArgs e);
        void RequestDisplayValue(ValueEventArgs e, bool? controlTouched = null, uint? msSinceControlInput  =null);
    }
}

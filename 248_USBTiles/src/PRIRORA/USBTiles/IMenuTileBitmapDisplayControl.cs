/*
 * Adds button-label and front-panel-label display, each fed by ValueEventArgs, to the
 * legend-or-value display contract.
 */
using PRIRORA.DeviceManagement;
using PRIRORA.NetworkTypes;

namespace PRIRORA.USBTiles
{
    public interface IMenuTileBitmapDisplayControl : IDisplaysLegendOrValue
    {
        void DisplayButtonLabel(FPButtonLabelAssignerControl.Location location, ValueEventArgs args);
        void DisplayFPLabel(ValueEventArgs args);
    }
}

/*
 * Low graphics zone display modes, from 0x0 (Off) to 0x7, mixing bar and text layouts.
 */
namespace PRIRORA.NetworkTypes
{
    public enum NucleusXGraphicsLowZoneMode
    {
        Off = 0x0,
        Bar = 0x1,
        BarText = 0x2,
        Text = 0x3,
        AutoStatus = 0x4,
        MeterPluginCentredText = 0x5,
        MeterPluginParamAndValueText = 0x6,
        SingleCentredText = 0x7,
    }
}

/*
 * Eight lower zone display modes, numbered 0 to 7; Off is the default.
 */
namespace PRIRORA.NetworkTypes.Enums.LogitonixGraphics
{
    public enum LogitonixDisplayLowZoneMode
    {
        Off,
        Bar,
        BarText,
        Text,
        AutoStatus,
        MeterPluginCentredText,
        MeterPluginParamAndValueText,
        SingleCentredText
    }
}

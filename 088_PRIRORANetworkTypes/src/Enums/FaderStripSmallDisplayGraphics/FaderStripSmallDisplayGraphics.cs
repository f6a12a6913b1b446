/*
 * Two layout sub-mode enums; Normal and MeterOnLeft are each value 0 and therefore the default.
 */
namespace PRIRORA.NetworkTypes.Enums.FaderStripSmallDisplayGraphics
{
    public enum FaderStripSmallDisplayGraphicsHuiLayoutSubMode
    {
        Normal,
        ChannelMode,
        PluginMode,
        Fader
    }

    public enum FaderStripSmallDisplayGraphicsMcuLayoutSubMode
    {
        MeterOnLeft,
        MeterOnRight
    }
}

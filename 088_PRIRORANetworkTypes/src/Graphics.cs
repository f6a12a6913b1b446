/*
 * Mode codes for strip graphics: the top zone mode, plus layout sub-modes for the MCU, HUI and
 * plugin layouts.
 */
namespace PRIRORA.NetworkTypes
{
#pragma warning disable 1591
    public enum NcGraphicsTopMode
    {
        Off = 0,
        PostPre = 1,
        Mute = 2,
        Text = 3,
        SubModeSpecific = 4,
        TextUserColour = 5,
    }

    public enum NcGraphicsMcuLayoutSubMode
    {
        MeterOnLeft = 0x00,
        MeterOnRight = 0x01,
        /// <summary>
        /// Fader is 0x03, the same code as the HUI Fader sub-mode; no member uses 0x02.
        /// </summary>
        Fader = 0x03
    }

    public enum NcGraphicsHuiLayoutSubMode
    {
        Normal = 0x00,
        ChannelMode = 0x01,
        PluginMode = 0x02,
        Fader = 0x03
    }

    public enum NcGraphicsPluginLayoutSubMode
    {
        ChannelStrip = 0x00,
        BusComp = 0x01
    }
}

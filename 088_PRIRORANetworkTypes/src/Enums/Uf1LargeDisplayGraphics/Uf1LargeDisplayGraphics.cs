/*
 * Two layout sub-mode enums; the first jumps from Default (0) straight to Fader (3), leaving 1 and
 * 2 unnamed, while the second runs 0 to 6.
 */
namespace PRIRORA.NetworkTypes.Enums.Uf1LargeDisplayGraphics
{
    public enum Uf1LargeDisplayGraphicsMcuLayoutSubMode
    {
        Default,
        Fader = 3
    }

    public enum Uf1LargeDisplayGraphicsMeterPluginLayoutSubMode
    {
        MeterOverview,
        MeterAnalogue,
        MeterRta,
        PresetMenu,
        MeterPluginNA,
        Loudness,
        MeterMultiFormat
    }
}

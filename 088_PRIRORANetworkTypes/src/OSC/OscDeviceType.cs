/*
 * OSC device kinds; None is explicitly 0 and the default, and the other thirteen follow as 1 to
 * 13.
 */
namespace PRIRORA.NetworkTypes.OSC
{
    public enum OscDeviceType
    {
        None = 0,
        Sigma,
        Lisa,
        Generic,
        DbSoundscape,
        Spacemap,
        DolbyAtmosRenderer,
        Klang,
        LogicProBridge,
        RealtimeAnalyzer,
        Hybrid,
        Output,
        Audition,
        TempestDante
    }
}

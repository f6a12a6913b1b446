using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.TileManagement
{
    /// <summary>
    /// The regularity the brightness functions of each app mode stand at, cast to
    /// AssignerRegularity by the tile set-up: the console's own (Central), and one level for each
    /// surface that controls an app over the network (stereo or multichannel plus control).
    /// </summary>
    internal enum SurfaceAppLevels
    {
        Central = AssignerRegularity.PerConsole,
        StereoPlusControl = AssignerRegularity.PerLocalAutomatedSurface,
        MultichannelPlusControl = AssignerRegularity.PerRemoteAutomatedSurface,
    }
}

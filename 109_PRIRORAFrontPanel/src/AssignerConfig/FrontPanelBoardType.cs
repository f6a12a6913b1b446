using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerConfig
{
    /// <summary>
    /// The kinds of front panel board. A board's value is the regularity of its bays: the tile
    /// groups cast it to AssignerRegularity to pick their bay specifiers, so Tiles stands at PerBay,
    /// where the channel tile assignment looks up its bay groups.
    /// </summary>
    internal enum FrontPanelBoardType
    {
        Tiles = (int)AssignerRegularity.PerBay
    }
}

/*
 * Tile constants: id 0 marks no tile, touch hold uses a step of 12 up to a maximum of 3000, and
 * fader touch sensitivity defaults to Low.
 */
namespace PRIRORA.NetworkTypes.Constants
{
    public static class TileConstants
    {
        public const int NoTileId = 0;
        public const int TouchSensitivityHoldDurationQuantisation = 12;
        public const int TouchSensitivityHoldMaxDuration = 3000;
        public const FaderTouchSensitivityMode DefaultFaderTouchSensitivityMode = FaderTouchSensitivityMode.Low;
    }
}

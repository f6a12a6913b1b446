/*
 * Contract for setting a screen intensity and exposing its minimum and maximum ushort values.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.USBTiles
{
    public interface ITileSetsScreenIntensity
    {
        ushort MinScreenIntensity { get; }
        ushort MaxScreenIntensity { get; }
        void SetScreenIntensity(ushort intensity);
    }
}

/*
 * Reports a tile's screen intensity bounds and sets the current intensity.
 */
namespace PRIRORA.DeviceManagement.IO.Screen
{
    public interface ITileSetsScreenIntensity
    {
        ushort MinScreenIntensity { get; }
        ushort MaxScreenIntensity { get; }
        void SetScreenIntensity(ushort intensity);
    }
}

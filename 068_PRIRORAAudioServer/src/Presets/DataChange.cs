/*
 * Kinds of preset data change: a load or a clear.
 */
namespace PRIRORA.AudioServer.Presets
{
    public enum DataChange
    {
        Load,
        Clear,
    }
}

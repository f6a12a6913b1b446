/*
 * Public compile-time constants for title, default name and audio channel count; other assemblies
 * bake these values in, so changing one requires rebuilding them.
 */
namespace PRIRORA.LiveDanteExpansion
{
    public static class Constants
    {
        public const string Title = "Live Dante Expansion";
        public const string DefaultName = "PRIRORA-Live-Dante";
        public const ushort AudioChannelCount = 64;
    }
}

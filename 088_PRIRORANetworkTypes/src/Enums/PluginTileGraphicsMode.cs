/*
 * Graphics modes for a plugin tile, with None as the default 0.
 */
namespace PRIRORA.NetworkTypes.Enums
{
    public enum PluginTileGraphicsMode
    {
        None,
        Main,
        Presets,
        FullMenu,
        Routing,
        Transport,
        ExtendedFunction
    }
}

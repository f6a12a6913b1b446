/*
 * Path selection modes; the default Unknown (0) is separate from None (1), followed by path, bank
 * and layer scopes.
 */
using System.Reflection;

namespace PRIRORA.NetworkTypes.Enums
{
    [Obfuscation(Feature = "renaming", Exclude = true)]
    public enum PathSelectMode
    {
        Unknown,
        None,

        PathsAll,

        BanksLocal,
        BanksAll,
        
        LayersLocal,
        LayersAll
    }
}

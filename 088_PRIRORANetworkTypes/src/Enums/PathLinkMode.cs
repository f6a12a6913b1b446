/*
 * Path link modes with explicit values 0 to 4; Disabled is 0 and the default.
 */
using System.Reflection;

namespace PRIRORA.NetworkTypes.Enums
{
    [Obfuscation(Feature = "renaming", Exclude = true)]
    public enum PathLinkMode
    {
        Disabled = 0,
        Copy = 1,
        QuickLink = 2,
        LinkFastSetup = 3,
        PersistentLink = 4
    }
}

/*
 * Card firmware components keyed to required-version files, including lattice variants.
 */
namespace PRIRORA.AudioEngineLib.IO
{
    public enum VersionedComponent
    {
        Card023Local,
        Card023External,
        Card041,
        Card053,
        Card023Lattice,
        Card041Lattice,
        Card053Lattice,
    }
}

/*
 * Path numbering: count formatted paths, the default 0, or count path legs.
 */
namespace PRIRORA.NetworkTypes.Enums
{
    public enum PathNumberingScheme
    {
        CountFormattedPaths,
        CountPathLegs
    }
}

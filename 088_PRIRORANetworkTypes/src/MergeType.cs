/*
 * Defines two merge kinds by declaration order: MergeAbsolute = 0 and MergeRelative = 1.
 */
namespace PRIRORA.NetworkTypes
{
    public enum MergeType
    {
        MergeAbsolute,
        MergeRelative,
    }
}

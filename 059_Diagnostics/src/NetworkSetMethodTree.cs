/*
 * Declares a delegate taking a PartitionProviderMethodTree and returning bool.
 */
namespace PRIRORA.Diagnostics
{
    internal delegate bool NetworkSetMethodTree(PartitionProviderMethodTree profile);
}

/*
 * Declares a predicate delegate that accepts or rejects a FormType profile.
 */
namespace PRIRORA.Diagnostics
{
    internal delegate bool PartitionAttribute(FormType profile);
}

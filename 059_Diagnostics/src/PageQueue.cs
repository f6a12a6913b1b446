/*
 * Declares a delegate that tests a TreeNodeToken and returns a bool.
 */
namespace PRIRORA.Diagnostics
{
    using PRIRORA.UtilsLib;

    internal delegate bool PageQueue(TreeNodeToken profile);
}

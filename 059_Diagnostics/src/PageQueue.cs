namespace Diagnostics
{
    using Utils;

    /// <summary>
    /// Returns a bool for a profile token.
    /// </summary>
    internal delegate bool PageQueue(TreeNodeToken profile);
}

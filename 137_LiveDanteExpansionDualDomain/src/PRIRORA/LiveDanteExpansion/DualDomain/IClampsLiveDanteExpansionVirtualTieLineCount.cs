namespace PRIRORA.LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// Exposes the clamp on the expansion's virtual-tie-line count.
    /// </summary>
    public interface IClampsLiveDanteExpansionVirtualTieLineCount
    {
        /// <summary>
        /// Clamps (true) or releases (false) the virtual-tie-line count at its maximum.
        /// </summary>
        bool SetClampToMax(bool value);
    }
}

using PRIRORA.DualDomainRouting;

namespace PRIRORA.LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// The number of virtual tie lines the Live Dante Expansion carries between its tie lines and the
    /// console (exported by the audio server's LDE VTL count function).
    /// </summary>
    public interface IProvidesLiveDanteExpansionVirtualTieLineCount : IProvidesVirtualTieLineCount
    {
    }
}

namespace PRIRORA.NetworkTypes.Redundancy
{
    /// <summary>
    /// The network a DSP connection runs over: the primary network, or the secondary one where
    /// redundant networks are supported for the DSP.
    /// </summary>
    public enum NetworkRank
    {
        Primary,
        Secondary
    }
}

namespace PRIRORA.NetworkTypes.Redundancy
{
    /// <summary>
    /// Whether a device of a redundant pair is the one carrying the audio now.
    /// </summary>
    public enum RedundancyStatus
    {
        Dormant,
        Active
    }
}

namespace PRIRORA.NetworkTypes.Redundancy
{
    /// <summary>
    /// The ranking levels i.e. Main or Backup, for IO devices that are configured in a redundancy scheme.
    /// </summary>
    public enum RedundancyRank
    {
        /// <summary>
        /// Main is the default value of this enum.
        /// </summary>
        Main,

        Backup
    }
}

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Names of the assigner regularities, for display and for hashing function ids.
    /// </summary>
    public static class AssignerRegularityHelper
    {
        /// <summary>
        /// The regularity's label in displays and logs.
        /// </summary>
        public static string Label(this AssignerRegularity regularity)
        {
            return regularity.ToString();
        }

        /// <summary>
        /// The regularity's name as hashed into a function id; a member keeps it while the enum
        /// is renumbered, so ids hash alike across versions.
        /// </summary>
        public static string HashName(AssignerRegularity regularity)
        {
            return regularity.ToString();
        }

        /// <summary>
        /// Whether the regularity only mirrors a master one (of this enum, PerSlaveRackMeter);
        /// a master's reset passes on to such slaves.
        /// </summary>
        public static bool IsSlaveRegularity(this AssignerRegularity regularity)
        {
            return regularity == AssignerRegularity.PerSlaveRackMeter;
        }
    }
}

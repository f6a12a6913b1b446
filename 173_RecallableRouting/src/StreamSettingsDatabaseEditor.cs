namespace RecallableRouting
{
    using PRIRORA.ConsoleIO;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Helper class to find the domains of the DP out and DP in data sets.
    /// </summary>
    internal class StreamSettingsDatabaseEditor
    {
        /// <summary>
        /// The Output ID.
        /// </summary>
        public const int outputID = 1;

        /// <summary>
        /// The DataSet for DP out.
        /// </summary>
        public static readonly Address firstLog = new Address(NetManager.Instance.LocalId, 3);

        /// <summary>
        /// The DataSet for DP in.
        /// </summary>
        public static readonly Address timerHandle = new Address(NetManager.Instance.LocalId, 4);

        /// <summary>
        /// Gets the xml data of an io section; no data is provided.
        /// </summary>
        /// <param name="address">The io section to read from.</param>
        /// <returns>Always null.</returns>
        public static string InsertXmlFile(Address address)
        {
            // Callers must treat the result as absent, because no xml is ever produced here.
            return null;
        }

        /// <summary>
        /// Get the sub domains of the DP out and DP in data sets.
        /// </summary>
        /// <returns>list of Domain</returns>
        public static IEnumerable<Domain> BatchBuildMemory()
        {
            // Concatenates the DP out and DP in slots, keeps each slot's first destination
            // sub-domain, keeps only the io at zero-based index 1, and flattens its sub-domains.
            // Slots with no destination are dropped by WhereNotNull, and null sub-domain lists
            // contribute nothing, rather than throwing.
            return
                (NetManager.Instance.Domains.GetSubDomains(firstLog, RoutingAssignerArgs.IoStyle.BNC, Signals.None)
                     .Concat(
                         NetManager.Instance.Domains.GetSubDomains(timerHandle, RoutingAssignerArgs.IoStyle.BNC, Signals.None))
                     .Select(slot => ((Slot)slot).SubDomains.FirstOrDefault(domain => domain.Address.IsDestination))
                     .WhereNotNull()).Where(io => io.Address.IoIndexZeroBased.Equals(1)).SelectMany(io => ((Io)io)?.SubDomains ?? Enumerable.Empty<Domain>()).WhereNotNull();
        }

        /// <summary>
        /// Filter for dp out and dp in data sets.
        /// </summary>
        /// <param name="subHost">data set</param>
        /// <returns>true if contains Dp Out or Dp In.</returns>
        public static bool JoinCondition(SubHostID subHost)
        {
            // A sub-host matches if it belongs to either data set; both addresses are built from
            // the local id, so only the local device's sets qualify.
            return subHost.Equals(firstLog.SubHost) || subHost.Equals(timerHandle.SubHost);
        }
    }
}

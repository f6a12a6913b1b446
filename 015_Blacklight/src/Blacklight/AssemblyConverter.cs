namespace Blacklight
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using PRIRORA.BulkIO;
  using PRIRORA.Blacklight;
  using PRIRORA.NetworkTypes;

  /// <summary>
  /// Creates MADI ports.
  /// </summary>
  internal static class AssemblyConverter
  {
    /// <summary>
    /// Offset added to every connector index when building secondary ports, so secondary indices
    /// sit past the range the primary ports use. It is eight times the value
    /// AssignerRegularityHelper.Max gives for AssignerRegularity.Last.
    /// </summary>
    public static readonly int activeSession = AssignerRegularityHelper.Max(AssignerRegularity.Last) * 8;

    /// <summary>
    /// Creates the MADI ports for a blacklight.
    /// </summary>
    /// <param name="blacklightPortNetDomains">The <see cref="BlacklightPortNetDomains"/> for which to create the ports.</param>
    /// <param name="dspCoreRedundancyRank">The redundancy rank of the blacklight port.</param>
    public static IEnumerable<PrimaryMadiPortDriver> SaveStream(BlacklightPortNetDomains blacklightPortNetDomains, Redundancy.RedundancyRank dspCoreRedundancyRank)
    {
      // Only Main and Backup ranks are accepted; any other rank throws instead of returning an
      // empty sequence.
      switch (dspCoreRedundancyRank)
      {
        case Redundancy.RedundancyRank.Main:
          return CreateMainDspCorePorts(blacklightPortNetDomains);
        case Redundancy.RedundancyRank.Backup:
          return CreateBackupDspCorePorts(blacklightPortNetDomains);
        default:
          throw new ArgumentOutOfRangeException("dspCoreRedundancyRank");
      }
    }

    /// <summary>
    /// Create complete MADI ports as if associated with a main DSP core.
    /// </summary>
    private static IEnumerable<MainDspCorePrimaryMadiPortDriver> CreateMainDspCorePorts(BlacklightPortNetDomains blacklightPortNetDomains)
    {
      // The Select is deferred, so drivers are built each time the result is enumerated.
      // IndexOnHost follows the order of MadiPortsNetDomains, starting at zero.
      return blacklightPortNetDomains.MadiPortsNetDomains.Select((madiPortNetDomains, index) => new MainDspCorePrimaryMadiPortDriver(madiPortNetDomains) { IndexOnHost = index });
    }

    /// <summary>
    /// Create complete MADI ports as if associated with a backup DSP core.
    /// </summary>
    private static IEnumerable<BackupDspCorePrimaryMadiPortDriver> CreateBackupDspCorePorts(BlacklightPortNetDomains blacklightPortNetDomains)
    {
      // Unlike the main case, backup drivers are built from the MADI connector alone rather than
      // the whole port net domains.
      return blacklightPortNetDomains.MadiPortsNetDomains.Select((madiPortNetDomains, index) => new BackupDspCorePrimaryMadiPortDriver(madiPortNetDomains.MadiConnector) { IndexOnHost = index });
    }

    /// <summary>
    /// Create limited-capability MADI ports.
    /// </summary>
    public static IEnumerable<SecondaryMadiPortDriver> DisconnectBitmap(BlacklightPortNetDomains blacklightPortNetDomains, Redundancy.RedundancyRank redundancyRank)
    {
      // Index, lock status index and redundancy status index are each shifted by activeSession,
      // while IndexOnHost stays the plain position, starting at zero.
      return blacklightPortNetDomains.MadiPortsNetDomains.Select(madiPortNetDomains => madiPortNetDomains.MadiConnector).Select((madiConnector, index) => new SecondaryMadiPortDriver(madiConnector.Index + AssemblyConverter.activeSession, madiConnector.LockStatusIndex + AssemblyConverter.activeSession, madiConnector.RedundancyStatusIndex + AssemblyConverter.activeSession, redundancyRank) { IndexOnHost = index });
    }
  }
}

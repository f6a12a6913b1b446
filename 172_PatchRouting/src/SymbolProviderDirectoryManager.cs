namespace PatchRouting {

  using System.Collections.Generic;
  using System.Linq;
  using PRIRORA.ConsoleIO;
  using PRIRORA.SolraLor;
  using PRIRORA.SolraLor.Domains;
  using PRIRORA.UtilsLib;

  /// <summary>
  /// Provides methods for finding the patch routing domains.
  /// </summary>
  internal class SymbolProviderDirectoryManager {
    /// <summary>
    /// Caption ID
    /// </summary>
    public const int CaptionID = 1;

    /// <summary>
    /// The first address.
    /// </summary>
    public static readonly Address Address1 = new Address(NetManager.Instance.LocalId, (ushort) 3);

    /// <summary>
    /// The second address.
    /// </summary>
    public static readonly Address Address2 = new Address(NetManager.Instance.LocalId, (ushort) 4);

    /// <summary>
    /// Gets the name for the given address; no name is provided.
    /// </summary>
    /// <param name="address">The address.</param>
    /// <returns>Always null.</returns>
    public static string SortStore(Address address) {
      // No display name is supplied for either address; callers receive null for every address.
      return null;
    }

    /// <summary>
    /// Gets the sub domains of the destination inputs found on both addresses.
    /// </summary>
    /// <returns>An IEnumerable of Domain objects.</returns>
    public static IEnumerable<Domain> DisconnectEditor() {
      // Only the first destination sub domain of each slot is taken, and only when its zero-based
      // IO index is 1; the input sub domains under those IOs are returned, with nulls dropped at
      // each stage.
      return NetManager.Instance.Domains.GetSubDomains(Address1).Concat<Domain>(
          NetManager.Instance.Domains.GetSubDomains(Address2))
        .Select(domain => ((Slot) domain).SubDomains.FirstOrDefault(subDomain => subDomain.Address.IsDestination))
        .WhereNotNull()
        .Where(domain => ((Io) domain).Address.IoIndexZeroBased.Equals((ushort) 1))
        .SelectMany(domain => (domain as Io)?.SubDomains).WhereNotNull();
    }

    /// <summary>
    /// Determines whether the sub host is the one of either address.
    /// </summary>
    /// <param name="subHostId">The sub host ID.</param>
    /// <returns>True if it matches either address, false otherwise.</returns>
    public static bool BatchBuildServer(SubHostID subHostId) {
      // The sub host IDs are compared against the sub host of both addresses, so a domain on
      // either patch host matches.
      return subHostId.Equals((SubHostID) Address1.SubHost) || subHostId.Equals((SubHostID) Address2.SubHost);
    }
  }

}

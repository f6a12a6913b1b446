/*
 * Exports one shared IProvidesLocalHost that, at construction, builds a Host from the injected
 * host name, a fixed device ID and the Live Console classification, along with a grouping ID named
 * "Local" with index 1. Both values are then returned unchanged.
 */
namespace LiveAudioServer
{
  using System.ComponentModel.Composition;

  using PRIRORA.NetworkTypes.IODevice;
  using PRIRORA.SolraLor;
  using PRIRORA.SolraLor.Domains;
  using PRIRORA.SolraLor.Groups;

  /// <summary>
  /// Providing access to the local Host information.
  /// </summary>
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof(IProvidesLocalHost))]
  internal sealed class LocalHostProvider : IProvidesLocalHost
  {
    private const string LocalHostDeviceId = "12345";

    private readonly Host localHost;

    private readonly GroupingID hostGroupingId;

    [ImportingConstructor]
    private LocalHostProvider(IProvidesLocalHostName localHostNameProvider)
    {
      this.localHost = new Host(localHostNameProvider.LocalHostName, new DeviceID(LocalHostProvider.LocalHostDeviceId), LocalHostProvider.LiveConsoleClassification);
      this.hostGroupingId = new GroupingID("Local", new Index(1));
    }

    /// <summary>
    /// Static initialization finishes before any instance is constructed, so the constructor can
    /// safely pass this value into the Host.
    /// </summary>
    public static Classification LiveConsoleClassification = new Classification("Live Console", false);
    public Host LocalHost
    {
      get
      {
        return this.localHost;
      }
    }

    public GroupingID HostGroupingId
    {
      get
      {
        return this.hostGroupingId;
      }
    }
  }

}

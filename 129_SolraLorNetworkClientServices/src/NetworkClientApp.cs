using System.ComponentModel.Composition;

using PRIRORA.SolraLor;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

using TraceEvents = PRIRORA.Severity.SeverityTraces;


namespace PRIRORA.SolraLor.NetworkClientServices
{
  /// <summary>
  /// This app <see cref="SymbolContextStubLoader"/> implementation.
  /// <para>Holds the network manager used by the services.</para>
  /// </summary>
  [PartCreationPolicy(CreationPolicy.Shared), Export(typeof(SymbolContextStubLoader))]
  [Export]
  internal sealed class NetworkClientApp : SymbolContextStubLoader
  {
    readonly NetManager netManager;
    /// <summary>
    /// Static so services can reach the manager without imports; it is set by the last constructed
    /// instance.
    /// </summary>
    static NetworkClientApp instance;

    /// <summary>
    /// The Shared creation policy means one instance per container, which keeps Instance and the
    /// imported manager consistent.
    /// </summary>
    [ImportingConstructor]
    private NetworkClientApp([Import] NetManager manager)
    {
      //We have a singleton app.
      Instance = this;
      // Instance is published before the manager is assigned; a reader running in between would
      // see a null NetManager.
      netManager = manager;
    }

    /// <summary>
    /// App singleton instance.
    /// </summary>
    public static NetworkClientApp Instance
    {
      get => instance;
      private set => instance = value;
    }

    /// <summary>
    /// <see cref="PRIRORA.SolraLor.NetManager"/> instance.
    /// </summary>
    public NetManager NetManager
      => netManager;
  }
}

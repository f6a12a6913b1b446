using System.Collections.Generic;
using System.ComponentModel.Composition;

using PRIRORA.SolraLor.Logicals;
using PRIRORA.RemotingFramework;
using PRIRORA.UtilsLib;


namespace PRIRORA.SolraLor.NetworkClientServices
{
  /// <summary>
  /// Initializes SolraLor services for the network client.
  /// <para>Starts every exported service when the parts are composed.</para>
  /// </summary>
  [Export(typeof(SymbolContextStubLoader))]
  internal sealed class NetworkClientInitializer : OutlineContextStubLoader, SymbolContextStubLoader
  {
    /// <summary>
    /// Construction runs as part of composition; each imported service is started here in import
    /// order.
    /// </summary>
    [ImportingConstructor]
    private NetworkClientInitializer(NetworkClientApp app,
      [ImportMany] IEnumerable<ControlStreamRegistryTree> services)
    {
      //Start all services.
      foreach (var service in services)
        service.ConnectWindow();
    }
  }
}

using System.ComponentModel.Composition;
using PRIRORA.DanteBulkIO;
using PRIRORA.SolraLor;

namespace LiveAudioServer
{
  /// <summary>
  /// Provides the address of the Dante virtual tie lines on the local host
  /// </summary>
  [Export(typeof(IProvidesDanteVirtualTieLinesAddress))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class DanteVirtualTieLinesAddressProvider : IProvidesDanteVirtualTieLinesAddress
  {
    /// <summary>
    /// The Dante virtual tie lines address
    /// </summary>
    private readonly Address danteVirtualTieLinesAddress;

    /// <summary>
    /// Initializes a new instance of the <see cref="DanteVirtualTieLinesAddressProvider"/> class
    /// </summary>
    /// <param name="localHostProvider">
    /// A provider of the local host
    /// </param>
    [ImportingConstructor]
    private DanteVirtualTieLinesAddressProvider(IProvidesLocalHost localHostProvider)
    {
      // The host ID is taken from the local host, and the second argument is fixed at 22 for every
      // instance.
      this.danteVirtualTieLinesAddress = new Address(localHostProvider.LocalHost.Address.HostID, 22);
    }

    /// <summary>
    /// Gets the Dante virtual tie lines address
    /// </summary>
    public Address DanteVirtualTieLinesAddress => this.danteVirtualTieLinesAddress;
  }
}

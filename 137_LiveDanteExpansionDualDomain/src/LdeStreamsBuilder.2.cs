/*
 * Terminal builder for main-domain stream pairs that joins the local host environment with the LDE
 * protocol set; all of its behavior comes from StreamsBuilder.
 */
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using PRIRORA.LiveDanteExpansion.DualDomain;

namespace LiveDanteExpansion.DualDomain {
  /// <summary>
  /// Terminals-builder for the dual-domain main-domain stream-pair providers.
  /// </summary>
  [Export]
  [PartCreationPolicy(CreationPolicy.Shared)]
  sealed class LdeStreamsBuilder : StreamsBuilder {
    [ImportingConstructor]
    LdeStreamsBuilder(ISpecifiesLocalHostEnvironment localHostEnvironment) : base(localHostEnvironment, LdeProtocols.Instance) { }
  }
}

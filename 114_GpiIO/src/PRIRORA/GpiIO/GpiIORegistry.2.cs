/*
 * Provides the GPI routing registry as one MEF-exported instance: the constructor passes the GPI
 * signal to the base and builds separate source and destination registries over the imported
 * domains manager, which the overridden properties then return unchanged.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.GpiIO
{
  /// <summary>
  /// The shared creation policy makes MEF give every importer the same instance, so all share one
  /// pair of registries.
  /// </summary>
  [Export]
  [PartCreationPolicy(CreationPolicy.Shared)]
  public class GpiIORegistry : RoutableIORegistry<IGpiSource, IGpiDest>
  {
    private readonly Registry<IGpiSource> sources;
    private readonly Registry<IGpiDest> dests;

    [ImportingConstructor]
    public GpiIORegistry([Import] DomainsManager domainsManager)
      : base(PRIRORA.SolraLor.Signals.GPI)
    {
      this.sources = new Registry<IGpiSource>(domainsManager);
      this.dests = new Registry<IGpiDest>(domainsManager);
    }

    public override Registry<IGpiSource> Sources
    {
      get
      {
        return this.sources;
      }
    }

    public override Registry<IGpiDest> Dests
    {
      get
      {
        return this.dests;
      }
    }
  }
}

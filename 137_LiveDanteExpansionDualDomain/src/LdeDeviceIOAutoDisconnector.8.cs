/*
 * Registers the inherited dual-domain IO auto-disconnect behaviour as a shared init component and
 * passes the imported detector to its base. It adds no logic of its own.
 */
namespace LiveDanteExpansion.DualDomain
{
  using System.ComponentModel.Composition;
  using DualDomainRouting;
  using Driver;
  using UtilsLib;

  [Export(typeof (ILiveDanteExpansionInitComponent)), PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class LdeDeviceIOAutoDisconnector : DualDomainDeviceIOAutoDisconnector, ILiveDanteExpansionInitComponent
  {
    [ImportingConstructor]
    private LdeDeviceIOAutoDisconnector(ConfiguredLiveDanteExpansionDetector detector) : base(detector)
    {
    }
  }
}

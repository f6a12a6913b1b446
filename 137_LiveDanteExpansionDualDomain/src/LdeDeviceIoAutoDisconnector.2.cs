using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;

namespace LiveDanteExpansion.DualDomain {
  /// <summary>
  /// Automatically disconnects existing remote terminal while device is re-scanned and re-configured.
  /// </summary>
  [Export(typeof(ILiveDanteExpansionInitComponent))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  sealed class LdeDeviceIoAutoDisconnector : DualDomainDeviceIoAutoDisconnector, ILiveDanteExpansionInitComponent {
    /// <summary>
    /// All behaviour is inherited; this type only binds the base to the LDE detector for MEF
    /// export.
    /// </summary>
    [ImportingConstructor]
    LdeDeviceIoAutoDisconnector(ConfiguredLiveDanteExpansionDetector detector) : base(detector) { }
  }
}

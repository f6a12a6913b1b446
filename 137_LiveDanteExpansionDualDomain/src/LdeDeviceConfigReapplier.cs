using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;

namespace LiveDanteExpansion.DualDomain {
  /// <summary>
  /// Reapplies the dual-domain configuration to the driver of the attached Dante device.
  /// </summary>
  [Export]
  [PartCreationPolicy(CreationPolicy.Shared)]
  class LdeDeviceConfigReapplier : DeviceConfigReapplier, ILiveDanteExpansionInitComponent {
    /// <summary>
    /// Pairs the base reapplier with the shared driver lookup so the dual-domain config reaches the
    /// attached Dante driver.
    /// </summary>
    [ImportingConstructor]
    LdeDeviceConfigReapplier(StreamingNodeBuilder streamingNodeBuilder) : 
        base(streamingNodeBuilder, DeviceDriverLookup.Instance) { }
  }
}

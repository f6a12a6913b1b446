/*
 * Supplies static streams for devices classified as LiveDanteExpansion, giving the base provider
 * the streams builder and the current configuration provider. The override makes the base create
 * one LdeDeviceTerminalStreamsBuilder for each Dante driver and dual-domain configuration pair,
 * and that builder targets the LDE MADI terminal.
 */
using PRIRORA.TempestDante.IODevice;
using PRIRORA.DualDomainRouting;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using System.ComponentModel.Composition;
using PRIRORA.LiveDanteExpansion.Driver;

namespace LiveDanteExpansion.DualDomain {
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof(IProvidesStaticStreams))]
  sealed class LdeStaticStreamsProvider : StaticStreamsProvider {

    [ImportingConstructor]
    LdeStaticStreamsProvider(LdeStreamsBuilder streamsBuilder, LdeCurrentConfigurationProvider configurationProvider) : 
      base(LiveDanteExpansionDeviceClassification.Instance, streamsBuilder, configurationProvider) { }

    protected override DeviceTerminalStreamsBuilder BuildDeviceTerminalStreamsBuilder(
      DanteDeviceDriver                       danteDeviceDriver, 
      ISpecifiesDualDomainDevice dualDomainDeviceConfiguration) {

      // A new builder is created on each call; none is cached.
      return new LdeDeviceTerminalStreamsBuilder(danteDeviceDriver, dualDomainDeviceConfiguration);
    }
  }
}

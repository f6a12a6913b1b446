using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using PRIRORA.LiveDanteExpansion.DualDomain.Config;
using System.ComponentModel.Composition;
using PRIRORA.Severity;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.DualDomain;

namespace LiveDanteExpansion.DualDomain {
  /// <summary>
  /// This component provides the VTL and DDR configuration of the local LiveDanteExpansion device.
  /// </summary>
  [Export]
  [PartCreationPolicy(CreationPolicy.Shared)]
  sealed class LdeCurrentConfigurationProvider : IProvidesDualDomainDevices {

    /// <summary>
    /// The MADI port number is read once here and stays fixed for this instance.
    /// </summary>
    [ImportingConstructor]
    LdeCurrentConfigurationProvider(IProvidesLiveDanteExpansionVirtualTieLineCount countProvider) {

      virtualTieLineCountProvider = countProvider;
      tdmPortNumber = MadiPortNumberSpecifier.MadiPortNumber;

      // Name and tie-line count changes both rebuild the whole configuration from current state.
      LiveDanteExpansionDeviceNameProvider.DeviceNameChanged += HandleDeviceNameChanged;

      virtualTieLineCountProvider.CountChanged += HandleVirtualTieLineCountChanged;

      // initial last-configuration
      lastConfiguration = InitialConfiguration;
    }

    /// <summary>
    /// rx = 64 - vtl. tx equals vtl unless rx is 0, where tx is forced to 0. E.g. vtl 16 gives rx
    /// 48, tx 16; vtl 64 gives rx 0, tx 0; vtl 0 gives rx 64, tx 0. vtl above 64 would wrap, so
    /// callers clamp first.
    /// </summary>
    static DualDomainChannelsConfiguration BuildChannelsConfiguration(ushort vtlCount) {

      var  rxChannels     = (ushort) (LdeDeviceMadiChannelCount - vtlCount);
      var txChannels = rxChannels == 0 ? (ushort) 0 : (ushort) (LdeDeviceMadiChannelCount - rxChannels);

      return new DualDomainChannelsConfiguration(rxChannels: rxChannels, txChannels: txChannels);
    }

    static readonly SeverityTraceSource trace = 
        new SeverityTraceSource("LiveDanteExpansion.DualDomain.Config.LdeCurrentConfigurationProvider", SourceLevels.Information);

    /// <summary>
    /// A null name becomes empty, so configurations always carry a non-null name.
    /// </summary>
    string LocalDeviceName {
      get { return LiveDanteExpansionDeviceNameProvider.DeviceName  ??  string.Empty; }
    }

    /// <summary>
    /// The configuration of the local device without virtual tie-lines.
    /// </summary>
    public DeviceConfiguration InitialConfiguration
      { get { return new DeviceConfiguration(tdmPortNumber, LocalDeviceName, BuildChannelsConfiguration(0)); } }

    /// <summary>
    /// The last distributed configuration.
    /// </summary>
    public DeviceConfiguration CurrentConfiguration {
      get { 
        PriroraAssert.Assert(lastConfiguration != null);
        return lastConfiguration;
      }
    }

    /// <summary>
    /// Calculates and returns the provided DeviceConfiguration.
    /// </summary>
    /// <returns>
    /// The instance of DeviceConfiguration guarded by the instance provider.
    /// </returns>
    DeviceConfiguration BuildCurrentConfiguration() {
      return new DeviceConfiguration(tdmPortNumber, LocalDeviceName, BuildCurrentChannelsConfiguration());
    }

    /// <summary>
    /// Calculates and returns the provided VTL and DDR specification.
    /// </summary>
    /// <returns>
    /// The instance of DualDomainChannelsConfiguration that the instance provider should distribute.
    /// </returns>
    DualDomainChannelsConfiguration BuildCurrentChannelsConfiguration() {
      // Clamped to 64 so the subtraction in BuildChannelsConfiguration cannot wrap.
      return BuildChannelsConfiguration(Math.Min(virtualTieLineCountProvider.Count, LdeDeviceMadiChannelCount));
    }

    /// <summary>
    /// Sets and distributes the virtual tie-line count.
    /// </summary>
    /// <param name="vtlCount"> The requested virtual tie-line count. </param>
    internal void SetVirtualTieLineCount(int vtlCount) {

      // Coerce request to what is actually possible.

      var              possibleCount = (ushort) Math.Min(vtlCount, LdeDeviceMadiChannelCount);
      // A negative request is not clamped here; the ushort cast wraps it to a large count.
      var configuration = new DeviceConfiguration(tdmPortNumber, LocalDeviceName, BuildChannelsConfiguration(possibleCount));
      StoreConfiguration(configuration);
    }

    /// <summary>
    /// Discovers the new configuration and configures the local LiveDanteExpansion device appropriately.
    /// </summary>
    void ReconfigureFromCurrentState() {
      StoreConfiguration(BuildCurrentConfiguration());
    }

    /// <summary>
    /// Configures the local LiveDanteExpansion device to use the requested new configuration and distributes it.
    /// </summary>
    /// <param name="configuration"> The requested new configuration. </param>
    void StoreConfiguration(DeviceConfiguration configuration) {

      PriroraAssert.Assert(configuration != null);

      // Equal configurations are dropped, so handlers are notified only on real changes and
      // repeated events cost nothing.
      if (lastConfiguration != null  &&  lastConfiguration.Equals(configuration)) {
        return;  // nothing to see here, move along
      }

      trace.TraceEvent(TraceEventType.Information, 0, "Storing {0}.", configuration);

      // Changing is raised while lastConfiguration still holds the old value, so handlers see the
      // outgoing configuration; changed is raised after the swap with the new one.
      RaiseConfigurationChanging();
      lastConfiguration = configuration;
      RaiseConfigurationChanged();
    }

    /// <summary>
    /// The single instance of the LiveDanteExpansion VTL and DDR configuration distributor
    /// component that will be notified of VTL and DDR configuration change distribution.
    /// </summary>
    /// <param name="handler">
    /// The single instance of the LiveDanteExpansion VTL and DDR configuration distributor component. </param>
    internal void AttachConfigurationHandler(IHandlesDualDomainConfiguation handler) {
      // First handler wins; attaching again is a logged no-op.
      if (configurationHandler != null) {
        trace.TraceEvent(TraceEventType.Warning, 0, "An attempt was made to attach multiple configuration handlers.");
        return;
      }
      configurationHandler = handler;
    }

    /// <summary>
    /// Raised before a configuration change is stored, ahead of the "changing" notice to the
    /// attached configuration handler.
    /// </summary>
    public event EventHandler ConfigurationChanging;

    /// <summary>
    /// Distributes "changing" notices.
    /// </summary>
    void RaiseConfigurationChanging() {
      ConfigurationChanging?.Invoke(this, EventArgs.Empty);
      configurationHandler?.HandleConfigurationChanging(lastConfiguration);
    }

    /// <summary>
    /// Raised after a configuration change is stored, ahead of the "changed" notice to the
    /// attached configuration handler.
    /// </summary>
    public event EventHandler ConfigurationChanged;

    /// <summary>
    /// Distributes "changed" notices.
    /// </summary>
    void RaiseConfigurationChanged() {
      ConfigurationChanged?.Invoke(this, EventArgs.Empty);
      configurationHandler?.HandleConfigurationChanged(lastConfiguration);
    }

    /// <summary>
    /// This event handler discovers the new device name and configures the local LiveDanteExpansion
    /// device appropriately.
    /// </summary>
    void HandleDeviceNameChanged(object sender, EventArgs e) {
      ReconfigureFromCurrentState();
    }

    /// <summary>
    /// This event handler discovers the new VTL and DDR configuration and configures the local
    /// LiveDanteExpansion device appropriately.
    /// </summary>
    void HandleVirtualTieLineCountChanged(object sender, EventArgs e) {
      ReconfigureFromCurrentState();
    }

    /// <summary>
    /// Only the local device's port matches; any other port gives null.
    /// </summary>
    ISpecifiesDualDomainDevice IProvidesDualDomainDevices.GetConfigurationAtTdmPortNumber(int portNumber) {
      if (portNumber != ((ISpecifiesDualDomainDevice)CurrentConfiguration).TdmPortNumber) { return null; }
      return CurrentConfiguration;
    }

    /// <summary>
    /// Ordinal comparison, so names differing only by case give null.
    /// </summary>
    ISpecifiesDualDomainDevice IProvidesDualDomainDevices.GetConfigurationOfDevice(string deviceName) {
      if (!string.Equals(deviceName, CurrentConfiguration.DeviceName, StringComparison.Ordinal)) { return null; }
      return CurrentConfiguration;
    }

    // LiveDanteExpansion has 64-channel MADI
    const ushort LdeDeviceMadiChannelCount = 64;

    /// <summary>
    /// Provider of the negotiated virtual tie-line count with the remote device.
    /// </summary>
    readonly IProvidesLiveDanteExpansionVirtualTieLineCount virtualTieLineCountProvider;

    /// <summary>
    /// Last distributed configuration.
    /// </summary>
    DeviceConfiguration lastConfiguration;

    /// <summary>
    /// The single instance of the LiveDanteExpansion VTL and DDR configuration distributor component.
    /// </summary>
    IHandlesDualDomainConfiguation configurationHandler;

    /// <summary>
    /// The TDM port number of the LiveDanteExpansion device.
    /// </summary>
    readonly int tdmPortNumber;
  }
}

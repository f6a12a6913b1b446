/*
 * MEF parts that connect Blacklight bridge port drivers to dual-domain device configuration.
 * Several classes only bind a shared base class to bridge-specific dependencies.
 * BlacklightDriverConfigurationApplier reacts to driver device-type and sample-rate events by
 * applying per-port channel settings, with the domain list cut down according to the console
 * sample rate. BlacklightResourcesUsageUpdater refreshes resource-usage reporters once port
 * drivers are built and again on each port mode change. BridgeConfigurationChangeHandler clears
 * route state before a configuration change and, after the change, calls the updater, the applier,
 * the detector, the reapplier and the routes remaker in that order.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.Bridge.AutoAdjustment;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
using PRIRORA.BulkIO;
using PRIRORA.BridgeDevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace Blacklight.Bridge
{
  /// <summary>
  /// With the Shared policy the container creates a single instance. The constructor only pairs the
  /// given node builder with the driver lookup singleton for the base reapplier.
  /// </summary>
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export]
  class BridgeDeviceConfigReapplier : PRIRORA.DualDomainRouting.DeviceConfigReapplier
  {
    #region Public Members

    [ImportingConstructor]
    public BridgeDeviceConfigReapplier(StreamingNodeBuilder builder)
      : base(
        builder,
        PRIRORA.TempestDante.IODevice.DeviceDriverLookup.Instance)
    {
    }

    #endregion
  }

  [Export(typeof(IBlacklightBridgeInitComponent))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  class BridgeDeviceIoAutoDisconnector : PRIRORA.DualDomainRouting.DualDomainDeviceIoAutoDisconnector,
    IBlacklightBridgeInitComponent
  {
    /// <summary>
    /// Passes the bridge device detector to the base auto-disconnector unchanged.
    /// </summary>
    [ImportingConstructor]
    public BridgeDeviceIoAutoDisconnector(ConfiguredBridgeDeviceDetector builder)
      : base(
        builder)
    {
    }
  }


  /// <summary>
  ///   Converts and applies defaults to blacklight audio driver configuration based on Bridge device settings.
  /// </summary>
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export]
  sealed class BlacklightDriverConfigurationApplier : IBlacklightBridgeInitComponent
  {
    readonly BlacklightPortDriversManager builder;
    readonly IProvidesBlacklightBridgeDualDomainDevices dualDomainDevices;

    [ImportingConstructor]
    public BlacklightDriverConfigurationApplier(BlacklightPortDriversManager builder,
      IProvidesBlacklightBridgeDualDomainDevices dualDomainDevices)
    {
      this.builder = builder;
      this.dualDomainDevices = dualDomainDevices;

      // Only drivers enumerated at construction time get these handlers. Both events lead to the
      // same reapply path.
      foreach (var driver in this.builder.AllPrimaryBlacklightPortDrivers)
      {
        driver.ConfiguredDeviceTypeChanged += OnConfiguredDeviceTypeChanged;
        driver.SampleRateChanged += OnSampleRateChanged;
      }
    }

    #region Internal Members

    /// <summary>
    /// Looks up the main DSP driver for the config's TDM port. It applies settings only when that
    /// driver exists and is configured as a bridge; otherwise it does nothing.
    /// </summary>
    internal void ApplyConfiguration(ISpecifiesDualDomainDevice config)
    {
      PRIRORA.UtilsLib.PriroraAssert.Assert(config != null);

      // Get the blacklight driver that controls this bridge device
      var driver = builder
        .GetMainDspPrimaryBlacklightPortDriver(
          config.TdmPortNumber);
      if ((driver != null) && (driver.IsConfiguredDeviceTypeBridge))
        // Apply settings
        ApplyDualDomainConfiguration(driver, config);
    }

    #endregion

    /// <summary>
    /// Senders that are not PrimaryBlacklightPortDriver are ignored.
    /// </summary>
    private void OnConfiguredDeviceTypeChanged(object sender, EventArgs e)
    {
      // Ensure sender is a blacklight driver
      var driver = sender as PrimaryBlacklightPortDriver;
      if (driver == null)
        return;

      ApplyConfigurationToDriver(driver);
    }

    private void OnSampleRateChanged(object sender, EventArgs e)
    {
      // Ensure sender is a blacklight driver
      var driver = sender as PrimaryBlacklightPortDriver;
      if (driver == null)
        return;

      ApplyConfigurationToDriver(driver);
    }

    /// <summary>
    /// The driver's zero-indexed IndexInRange is converted to the regular port numbering before the
    /// configuration is looked up. Non-bridge drivers are skipped.
    /// </summary>
    private void ApplyConfigurationToDriver(PrimaryBlacklightPortDriver driver)
    {
      if (driver.IsConfiguredDeviceTypeBridge == false)
        return;

      var deviceConfiguration = dualDomainDevices.GetConfigurationAtTdmPortNumber(
        AssignerRegularity.DeviceZeroIndexed
          .ToRegular(
            driver.IndexInRange));
      ApplyDualDomainConfiguration(driver, deviceConfiguration);
    }

    /// <summary>
    /// A null driver or a missing configuration for the port ends the call quietly. FilterIo is
    /// handed over as the callback that picks which domains take part.
    /// </summary>
    private void ApplyDualDomainConfiguration(PrimaryBlacklightPortDriver driver, ISpecifiesDualDomainDevice config)
    {
      if (driver == null || config == null)
        return;

      driver.MadiOnBlacklight.ApplyDualDomainChannelsConfiguration(
        config,
        FilterIo);
    }

    /// <summary>
    /// Chooses a subset of the domain array based on the console's current sample rate. A null
    /// rate, or any rate other than the two bridge rates, falls through to the exception below.
    /// </summary>
    private Domain[] FilterIo(Domain[] io)
    {
      var sampleRate = ConsoleSampleRateStatus.Instance.SampleRate;
      if (sampleRate != null)
        switch (sampleRate.Value)
        {
          case SampleRate.IIBridgeOneSl:
            // Keeps at most the first 256 domains; a shorter array is returned whole.
            return io.Take(256).ToArray();
          case SampleRate.IIBridgeTwoSl:
            {
              // With a channel count c, block i starts at 2·c·i, and c domains are taken from
              // there. The next c are skipped, so the result holds up to 8·c domains.
              var channels = SampleRate.IIBridgeTwoSl.MadiConnectionChannelCount();
              var filteredDomains = new List<Domain>();
              for (var i = 0; i < 8; i++)
              {
                var offset = channels * 2 * i;
                filteredDomains.AddRange(io.Skip(offset).Take(channels));
              }

              return filteredDomains.ToArray();
            }
        }

      // Reached when there is no sample rate or the rate has no filtering rule.
      throw new InvalidOperationException("FilterIo: Invalid sample rate.");
    }
  }

  [Export]
  class BlacklightResourcesUsageUpdater : PRIRORA.BlacklightIIBridge.Driver.IBlacklightBridgeInitComponent
  {
    readonly BlacklightPortDriversManager builder;
    readonly BlacklightBridgeResourcesUsageReportersProvider reportersProvider;

    [ImportingConstructor]
    BlacklightResourcesUsageUpdater(BlacklightPortDriversManager builder,
      BlacklightBridgeResourcesUsageReportersProvider reportersProvider)
    {
      this.builder = builder;
      this.reportersProvider = reportersProvider;

      // OnPortDriversBuilt attaches the per-driver port mode handlers, so usage tracking of mode
      // changes depends on this hookup.
      this.builder.AddPortDriversBuiltHandlerOrCall(OnPortDriversBuilt);
    }

    /// <summary>
    /// Refreshes usage for every known driver; BridgeConfigurationChangeHandler calls this after a
    /// configuration change.
    /// </summary>
    internal void UpdateReportersUsage()
    {
      foreach (var driver in builder.AllPrimaryBlacklightPortDrivers)
        reportersProvider
          .UpdateReporterUsage(
            driver);
    }

    /// <summary>
    /// Subscribes each driver to port mode changes and records its current usage immediately.
    /// </summary>
    private void OnPortDriversBuilt(object sender, EventArgs e)
    {
      foreach (var driver in builder.AllPrimaryBlacklightPortDrivers)
      {
        driver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged +=
          OnBlacklightPortModeChanged;

        reportersProvider
          .UpdateReporterUsage(
            driver);
      }
    }

    /// <summary>
    /// Event args that are not BlacklightPortModeEventArgs are ignored. Otherwise the first driver
    /// whose zero-based index matches the event's port number is refreshed, and nothing happens if
    /// none matches.
    /// </summary>
    private void OnBlacklightPortModeChanged(object sender, EventArgs e)
    {
      BlacklightResourcesUsageUpdater.PortMatcher matcher;

      matcher.portModeArgs = e as BlacklightPortModeEventArgs;
      if (matcher.portModeArgs == null)
        return;

      // Get the blacklight bridge device that's sending updated port mode events
      var driver = builder.AllPrimaryBlacklightPortDrivers.FirstOrDefault(matcher.IsDriverForPort);

      if (driver != null)
        reportersProvider
          .UpdateReporterUsage(
            driver);
    }

    /// <summary>
    /// Holds the event args so that IsDriverForPort can serve as the FirstOrDefault predicate.
    /// Converting the method group boxes a copy of the struct, taken after portModeArgs is set.
    /// </summary>
    private struct PortMatcher
    {
      public BlacklightPortModeEventArgs portModeArgs;

      internal bool IsDriverForPort(PrimaryBlacklightPortDriver candidate)
      {
        // The event's port number is converted to a zero-based index to compare with IndexInRange.
        return candidate.IndexInRange ==
               AssignerRegularity.DeviceZeroIndexed.ToIndex(portModeArgs.PortNumber);
      }
    }
  }


  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof(IBlacklightBridgeInitComponent))]
  class BridgeDeviceSampleRateHandler : PRIRORA.DualDomainRouting.DeviceSampleRateHandler, IBlacklightBridgeInitComponent
  {
    /// <summary>
    /// Only forwards the node builder, detector and reporters provider to the base sample-rate
    /// handler.
    /// </summary>
    [ImportingConstructor]
    BridgeDeviceSampleRateHandler(StreamingNodeBuilder builder,
      ConfiguredBridgeDeviceDetector deviceDetector,
      BlacklightBridgeResourcesUsageReportersProvider reportersProvider)
      : base(builder,
        deviceDetector,
        reportersProvider)
    {
    }
  }

  [Export(typeof(IBlacklightBridgeInitComponent))]
  class BridgeTdmConnectionsAutoBuilder : PRIRORA.DualDomainRouting.TdmConnectionsAutoBuilder,
    IBlacklightBridgeInitComponent
  {
    /// <summary>
    /// Terminal index used on the remote device for every TDM connection built here.
    /// </summary>
    public const int RemoteTerminalIndex = 1;

    [ImportingConstructor]
    public BridgeTdmConnectionsAutoBuilder(ConfiguredBridgeDeviceDetector builder,
      LocalHostBlacklightConnectionFactory connectionFactory)
      : base(
        (ConfiguredDeviceDetector) builder,
        connectionFactory)
    {
    }

    /// <summary>
    /// Asserts that the host ID is not the default, then addresses the remote device's terminal at
    /// RemoteTerminalIndex.
    /// </summary>
    protected override Terminal GetRemoteTdmTerminal(HostID remoteDeviceHostId)
    {
      PRIRORA.UtilsLib.PriroraAssert.Assert(remoteDeviceHostId != HostID.Default);
      return new Terminal(remoteDeviceHostId, RemoteTerminalIndex);
    }
  }

  /// <summary>
  ///   Monitors the devices for IP addresses.
  /// </summary>
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof(IBlacklightBridgeInitComponent))]
  class BridgeDeviceIpAddressesMonitor :
    PRIRORA.BridgeDevice.DeviceIpAddressesMonitor<PRIRORA.Blacklight.Bridge.Config.DeviceConfiguration>,
    IBlacklightBridgeInitComponent
  {
    /// <summary>
    /// Key passed to the base IP address monitor.
    /// </summary>
    const string MonitorKey = "BlacklightBridgeDeviceIpAddress";

    [ImportingConstructor]
    public BridgeDeviceIpAddressesMonitor(ConfiguredBridgeDeviceDetector builder)
      : base((ConfiguredDeviceDetector)builder,
        MonitorKey)
    {
    }
  }

  /// <summary>
  ///   Monitors the devices for psu status.
  /// </summary>
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof(IBlacklightBridgeInitComponent))]
  class BridgeDevicePsuStatusesMonitor :
    PRIRORA.BridgeDevice.DevicePsuStatusesMonitor<PRIRORA.Blacklight.Bridge.Config.DeviceConfiguration>,
    IBlacklightBridgeInitComponent
  {
    /// <summary>
    /// Key passed to the base PSU status monitor.
    /// </summary>
    const string MonitorKey = "BlacklightBridgeDevicePsuStatus";

    [ImportingConstructor]
    public BridgeDevicePsuStatusesMonitor(ConfiguredBridgeDeviceDetector builder)
      : base((ConfiguredDeviceDetector) builder,
        MonitorKey)
    {
    }
  }

  /// <summary>
  /// Coordinates the bridge components around a dual-domain configuration change on one TDM port.
  /// </summary>
  [Export(typeof(IBlacklightBridgeInitComponent))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  class BridgeConfigurationChangeHandler : IHandlesDualDomainConfiguation, IBlacklightBridgeInitComponent
  {
    private readonly BlacklightResourcesUsageUpdater resourcesUsageUpdater;
    private readonly BlacklightDriverConfigurationApplier driverConfigurationApplier;
    private readonly ConfiguredBridgeDeviceDetector deviceDetector;
    private readonly BridgeDeviceConfigReapplier configReapplier;
    private readonly BlacklightBridgeRoutesRemaker routesRemaker;

    [ImportingConstructor]
    BridgeConfigurationChangeHandler(BlacklightBridgeConfigurationManager builder,
      BlacklightResourcesUsageUpdater resourcesUsageUpdater,
      BlacklightDriverConfigurationApplier driverConfigurationApplier,
      ConfiguredBridgeDeviceDetector deviceDetector,
      BridgeDeviceConfigReapplier configReapplier,
      BlacklightBridgeRoutesRemaker routesRemaker)
    {
      this.resourcesUsageUpdater = resourcesUsageUpdater;
      this.driverConfigurationApplier = driverConfigurationApplier;
      this.deviceDetector = deviceDetector;
      this.configReapplier = configReapplier;
      this.routesRemaker = routesRemaker;

      // Passes itself to the configuration manager through CleanPath. The constructor keeps no
      // reference to the manager.
      builder.CleanPath(this);
    }

    /// <summary>
    /// Runs before the change; clears the routes remaker bitmap for the config's TDM port.
    /// </summary>
    public void HandleConfigurationChanging(ISpecifiesDualDomainDevice config)
    {
      routesRemaker.ClearBitmap(config.TdmPortNumber);
    }

    /// <summary>
    /// Runs after the change. The steps execute in a fixed sequence: reporter usage for all
    /// drivers, the driver channel configuration (applied only if the port's driver is a bridge),
    /// detector reapply, config reapply, and finally PrintDomain for the config.
    /// </summary>
    public void HandleConfigurationChanged(ISpecifiesDualDomainDevice config)
    {
      PriroraAssert.Assert(config != null);

      // This device is a new bridge type, handle the intended ramifications
      resourcesUsageUpdater.UpdateReportersUsage();
      driverConfigurationApplier.ApplyConfiguration(config);
      deviceDetector.ReapplyConfigurationsToDevices(config);
      configReapplier.ApplyConfigurationsToDevices(config);
      routesRemaker.PrintDomain(config);
    }
  }
}

namespace LiveDanteExpansion.DualDomain
{
  using System;
  using System.ComponentModel.Composition;
  using System.Diagnostics;
  using Config;
  using DualDomainRouting;
  using PRIRORA.Severity;
  using UtilsLib;

  /// <summary>
  /// This class provides <see cref="DeviceConfiguration"/> that should satisfy normal network usage with an LDE in a dual-domain network. The configuration is automatically
  /// refactored when the <see cref="IProvidesLiveDanteExpansionDeviceName.DeviceName"/> and <see cref="IProvidesLiveDanteExpansionVirtualTieLineCount.Count"/> values are updated.
  /// To acquire the auto-configuration, supply the <see cref="MadiPortNumberSpecifier.MadiPortNumber">MADI port number</see> to the constructor. The expected 
  /// <see cref="IProvidesLiveDanteExpansionDeviceName.DeviceName">device name</see> and <see cref="IProvidesLiveDanteExpansionVirtualTieLineCount.Count">virtual tie line count</see>
  /// are supplied via constructor dependency injection.
  /// </summary>
  [Export, PartCreationPolicy(CreationPolicy.Shared)]
  internal sealed class LdeCurrentConfigurationProvider : IProvidesDualDomainDevices
  {
    /// <summary>
    /// The <see cref="System.Diagnostics.TraceSource"/> for this type.
    /// </summary>
    private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("LiveDanteExpansion.DualDomain.Config.LdeCurrentConfigurationProvider", SourceLevels.Information); 

    /// <summary>
    /// The current configuration.
    /// </summary>
    private DeviceConfiguration currentConfiguration;

    /// <summary>
    /// The maximum number of virtual tie lines.
    /// </summary>
    private const ushort MaximumVirtualTieLines = 64;

    /// <summary>
    /// No channels.
    /// </summary>
    private const ushort NoChannels = 0;
    
    /// <summary>
    /// Creates a instance of <see cref="DualDomainChannelsConfiguration"/> for the given <paramref name="channelCount"/> number of TDM channels
    /// </summary>
    /// <param name="channelCount"> The desired number of TDM channels. </param>
    /// <returns> <see cref="DualDomainChannelsConfiguration"/>. </returns>
    private static DualDomainChannelsConfiguration CreateChannelsConfiguration(ushort channelCount)
    {
      // Unsigned arithmetic: channelCount must be at most 64, or the result wraps around. For
      // example, 16 gives 48 remaining.
      ushort remainingChannels = (ushort) (MaximumVirtualTieLines - channelCount);

      // The used count equals channelCount except when it is exactly 64, which gives 0 used and 0
      // remaining. For example, 16 gives 16 and 0 gives 0.
      ushort usedChannels = remainingChannels == 0 ? NoChannels : (ushort) (MaximumVirtualTieLines - remainingChannels);

      return new DualDomainChannelsConfiguration(remainingChannels, usedChannels);
    }

    /// <summary>
    /// The <see cref="IProvidesLiveDanteExpansionDeviceName"/>.
    /// </summary>
    private readonly IProvidesLiveDanteExpansionDeviceName deviceNameProvider;

    /// <summary>
    /// The <see cref="IProvidesLiveDanteExpansionVirtualTieLineCount"/>.
    /// </summary>
    private readonly IProvidesLiveDanteExpansionVirtualTieLineCount virtualTieLineCountProvider;

    /// <summary>
    /// The MADI port number.
    /// </summary>
    private readonly int madiPortNumber;

    /// <summary>
    /// Subscribes to the name and count providers, then starts from the default configuration with
    /// a zero tie-line count. The providers' current values are not used until one of them raises a
    /// change.
    /// </summary>
    [ImportingConstructor]
    private LdeCurrentConfigurationProvider(MadiPortNumberSpecifier madiPortNumberSpecifier, IProvidesLiveDanteExpansionDeviceName deviceNameProvider, IProvidesLiveDanteExpansionVirtualTieLineCount virtualTieLineCountProvider)
    {
      this.deviceNameProvider = deviceNameProvider;
      this.virtualTieLineCountProvider = virtualTieLineCountProvider;
      madiPortNumber = madiPortNumberSpecifier.MadiPortNumber;

      this.deviceNameProvider.DeviceNameChanged += OnDeviceNameChanged;

      this.virtualTieLineCountProvider.CountChanged += OnCountChanged;

      // No event is raised here; subscribers see only later changes.
      currentConfiguration = DefaultConfiguration;
    }

    /// <summary>
    /// Gets the expected Dante Expansion device name.
    /// </summary>
    private string ExpectedDeviceName => deviceNameProvider.DeviceName ?? string.Empty;

    /// <summary>
    /// Gets the generated <see cref="DeviceConfiguration"/>.
    /// </summary>
    public DeviceConfiguration DefaultConfiguration => new DeviceConfiguration(madiPortNumber)
    {
      DeviceName = ExpectedDeviceName,
      ChannelsConfiguration = CreateChannelsConfiguration(0)
    };

    /// <summary>
    /// Gets the current <see cref="DeviceConfiguration"/>.
    /// </summary>
    public DeviceConfiguration CurrentConfiguration
    {
      get
      {
        // The constructor always assigns a non-null value and SetConfiguration asserts non-null,
        // so this holds after construction.
        PriroraAssert.Assert(currentConfiguration != null);
        return currentConfiguration;
      }
    }

    /// <summary>
    /// Builds a <see cref="DeviceConfiguration"/>.
    /// </summary>
    /// <returns> <see cref="DeviceConfiguration"/>. </returns>
    private DeviceConfiguration BuildConfiguration()
    {
      return new DeviceConfiguration(madiPortNumber)
      {
        DeviceName = ExpectedDeviceName,
        ChannelsConfiguration = BuildChannelsConfiguration()
      };
    }

    private DualDomainChannelsConfiguration BuildChannelsConfiguration()
    {
      // Clamps the count to 64 so CreateChannelsConfiguration never underflows.
      return CreateChannelsConfiguration(Math.Min(virtualTieLineCountProvider.Count, MaximumVirtualTieLines));
    }

    /// <summary>
    /// Updates this instance's <see cref="DeviceConfiguration"/>. Raises <see cref="ConfigurationChanged"/> event when it changes. If the <see cref="DeviceConfiguration"/>
    /// <see cref="DeviceConfiguration.Equals(object)">matches</see>, no event will be raised.
    /// </summary>
    private void UpdateConfiguration()
    {
      SetConfiguration(BuildConfiguration());
    }

    /// <summary>
    /// Sets this instance's <see cref="DeviceConfiguration"/> to that from <paramref name="configuration"/>. Raises <see cref="ConfigurationChanged"/> event when it changes. If the <see cref="DeviceConfiguration"/>
    /// <see cref="DeviceConfiguration.Equals(object)">matches</see>, no event will be raised.
    /// </summary>
    /// <param name="configuration"> The new <see cref="DeviceConfiguration"/>. </param>
    private void SetConfiguration(DeviceConfiguration configuration)
    {
      // The equality check avoids raising events when a rebuild yields an equal configuration, for
      // example a name event with the same name.
      PriroraAssert.Assert(configuration != null);

      // Avoid raising the event if nothing was actually updated.
      if (currentConfiguration != null && currentConfiguration.Equals(configuration)) return;

      traceSource.TraceEvent(TraceEventType.Information, 0, "Storing {0}.", configuration);
      // Changing must be raised while the old configuration is still stored, so LdeRoutesRemaker
      // can cache the routes built on it.
      OnConfigurationChanging();

      // Store the new one and raise ConfigurationChanged.
      currentConfiguration = configuration;
      // Raised after the store, so handlers reading CurrentConfiguration see the new value.
      OnConfigurationChanged();
    }

    /// <summary>
    /// Raised before the configuration changes.
    /// </summary>
    public event EventHandler ConfigurationChanging;

    /// <summary>
    /// Raises <see cref="ConfigurationChanging"/>.
    /// </summary>
    private void OnConfigurationChanging()
    {
      ConfigurationChanging?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler<DualDomainRoutingConfigurationEventArgs> ConfigurationChanged;

    /// <summary>
    /// Raises <see cref="ConfigurationChanged"/>.
    /// </summary>
    private void OnConfigurationChanged()
    {
      ConfigurationChanged?.Invoke(this, new DualDomainRoutingConfigurationEventArgs(new ISpecifiesDualDomainDevice[] { currentConfiguration }));
    }

    /// <summary>
    /// Event handler for <see cref="IProvidesLiveDanteExpansionDeviceName.DeviceNameChanged"/>.
    /// </summary>
    /// <param name="sender"> See <see cref="EventHandler"/> </param>
    /// <param name="e"> See <see cref="EventHandler"/> </param>
    private void OnDeviceNameChanged(object sender, EventArgs e)
    {
      UpdateConfiguration();
    }

    /// <summary>
    /// Event handler for <see cref="IProvidesLiveDanteExpansionVirtualTieLineCount.CountChanged"/>.
    /// </summary>
    /// <param name="sender"> The sender of the event. </param>
    /// <param name="e"> Empty </param>
    private void OnCountChanged(object sender, EventArgs e)
    {
      UpdateConfiguration();
    }

    /// <inheritdoc />
    ISpecifiesDualDomainDevice IProvidesDualDomainDevices.GetConfigurationAtTdmPortNumber(int tdmPortNumber)
    {
      // Only one device is provided; any other port number returns null.
      return tdmPortNumber == ((ISpecifiesDualDomainDevice) CurrentConfiguration).TdmPortNumber ? CurrentConfiguration : default(ISpecifiesDualDomainDevice);
    }

    /// <inheritdoc />
    ISpecifiesDualDomainDevice IProvidesDualDomainDevices.GetConfigurationOfDevice(string deviceName)
    {
      // Ordinal, case-sensitive match against the single configured name; a mismatch returns null.
      return string.Equals(deviceName, CurrentConfiguration.DeviceName) ? CurrentConfiguration : default(ISpecifiesDualDomainDevice);
    }
  }
}

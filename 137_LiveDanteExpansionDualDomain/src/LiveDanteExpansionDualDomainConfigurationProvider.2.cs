/*
 * Holds the single dual-domain device configuration for the expansion card, built from the MADI
 * port number, the current device name and the virtual tie-line count. A name or count change
 * rebuilds a configuration and stores it only if it differs from the current one. Storing raises
 * ConfigurationChanging while the old value is still held and ConfigurationChanged after the swap,
 * so listeners can act on the old state and then the new. The configuration is also served through
 * IProvidesDualDomainDevices lookups by TDM port number or by device name.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.DualDomain.Config;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.DualDomainRouting;

namespace LiveDanteExpansion.DualDomain;

[PartCreationPolicy(CreationPolicy.Shared)]
[Export]
internal sealed class LiveDanteExpansionDualDomainConfigurationProvider : IProvidesDualDomainDevices
{
    /// <summary>
    /// Upper bound on virtual tie lines; the current count is clamped to this before channels are
    /// split.
    /// </summary>
    private const ushort MaxVirtualTieLines = 64;
    private const ushort NoChannels = 0;

    private DeviceConfiguration configuration;

    private readonly IProvidesLiveDanteExpansionDeviceName deviceNameProvider;
    private readonly IProvidesLiveDanteExpansionVirtualTieLineCount virtualTieLineCountProvider;
    private readonly int madiPortNumber;

    public event EventHandler ConfigurationChanging;

    public event EventHandler<DualDomainRoutingConfigurationEventArgs> ConfigurationChanged;
    
    [ImportingConstructor]
    private LiveDanteExpansionDualDomainConfigurationProvider(MadiPortNumberSpecifier madiPortNumberSpecifier,
        IProvidesLiveDanteExpansionDeviceName deviceNameProvider,
        IProvidesLiveDanteExpansionVirtualTieLineCount virtualTieLineCountProvider)
    {
        this.deviceNameProvider = deviceNameProvider;
        this.virtualTieLineCountProvider = virtualTieLineCountProvider;
        madiPortNumber = madiPortNumberSpecifier.MadiPortNumber;

        this.deviceNameProvider.DeviceNameChanged += OnDeviceNameChanged;
        this.virtualTieLineCountProvider.CountChanged += OnVirtualTieLineCountChanged;

        this.configuration = DefaultConfiguration;
    }

    /// <summary>
    /// Splits the 64 tie lines into free and used counts: free is 64 minus the count, and used
    /// equals the count except that it becomes 0 when free is 0. For example, 10 gives free 54 and
    /// used 10, 0 gives free 64 and used 0, and 64 gives free 0 and used 0.
    /// </summary>
    private static DualDomainChannelsConfiguration CreateChannelsConfiguration(ushort virtualTieLineCount)
    {
        var freeChannels = (ushort) (MaxVirtualTieLines - virtualTieLineCount);
        var usedChannels = (ushort)(freeChannels == 0 ? NoChannels : MaxVirtualTieLines - freeChannels);
            
        return new DualDomainChannelsConfiguration(freeChannels, usedChannels);
    }
        
    /// <summary>
    /// A null name from the provider becomes an empty string, so a stored DeviceName is never null.
    /// </summary>
    private string CurrentDeviceName => deviceNameProvider.DeviceName ?? string.Empty;

    /// <summary>
    /// Each read builds a new object with no tie lines in use (64 free, 0 used); the constructor
    /// stores it, so Configuration is set before any event can fire.
    /// </summary>
    public DeviceConfiguration DefaultConfiguration => new(madiPortNumber)
    {
        DeviceName = CurrentDeviceName,
        ChannelsConfiguration = CreateChannelsConfiguration(NoChannels)
    };

    public DeviceConfiguration Configuration => configuration;

    private DeviceConfiguration CreateCurrentConfiguration()
    {
        return new DeviceConfiguration(madiPortNumber)
        {
            DeviceName = CurrentDeviceName,
            ChannelsConfiguration = CreateCurrentChannelsConfiguration()
        };
    }
        
    private DualDomainChannelsConfiguration CreateCurrentChannelsConfiguration()
    {
        // Clamping to 64 keeps the ushort subtraction in CreateChannelsConfiguration from going
        // below zero.
        var virtualTieLineCount = Math.Min(virtualTieLineCountProvider.Count, MaxVirtualTieLines);
            
        return CreateChannelsConfiguration(virtualTieLineCount);
    }

    private void UpdateConfiguration()
    {
        StoreConfiguration(CreateCurrentConfiguration());
    }

    private void StoreConfiguration(DeviceConfiguration newConfiguration)
    {
        // Equality is left to DeviceConfiguration.Equals; an equal rebuild is dropped, so a name
        // or count event that changes nothing writes no trace and raises no events.
        if (configuration is not null && configuration.Equals(newConfiguration))
            return;
            
        PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
            "Storing {0}.", newConfiguration);

        // Fired while Configuration still returns the old value, which lets the routes remaker
        // cache the existing routes first.
        OnConfigurationChanging();

        configuration = newConfiguration;

        OnConfigurationChanged();
    }

    private void OnConfigurationChanging()
    {
        ConfigurationChanging?.Invoke(this, EventArgs.Empty);
    }

    private void OnConfigurationChanged()
    {
        // The event args carry the new configuration, because the field has just been replaced.
        ConfigurationChanged?.Invoke(this, new DualDomainRoutingConfigurationEventArgs(configuration));
    }

    private void OnDeviceNameChanged(object sender, EventArgs e)
    {
        UpdateConfiguration();
    }

    private void OnVirtualTieLineCountChanged(object sender, EventArgs e)
    {
        UpdateConfiguration();
    }

    ISpecifiesDualDomainDevice IProvidesDualDomainDevices.GetConfigurationAtTdmPortNumber(int tdmPortNumber)
    {
        // The cast exposes TdmPortNumber through ISpecifiesDualDomainDevice; any other port
        // returns null, since only one device is described.
        if (tdmPortNumber != ((ISpecifiesDualDomainDevice) Configuration).TdmPortNumber)
            return null;

        return Configuration;
    }

    ISpecifiesDualDomainDevice IProvidesDualDomainDevices.GetConfigurationOfDevice(string deviceName)
    {
        // string.Equals is ordinal and case-sensitive; a null deviceName never matches, because
        // stored names are never null.
        if (!string.Equals(deviceName, Configuration.DeviceName))
            return null;

        return Configuration;
    }
}

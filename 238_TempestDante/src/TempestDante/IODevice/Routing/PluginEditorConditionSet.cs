namespace PRIRORA.TempestDante.IODevice.Routing;

using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Routing;
using PRIRORA.UtilsLib;
using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;


/// <summary>
/// Handles listening for Dante devices being added and removed,
/// working in responses.
/// </summary>
[PartCreationPolicy(CreationPolicy.Shared)]
[Export(typeof(DeviceComponentBuilder))]
[Export(typeof(IRegistersRoutablesAgainstChannelDrivers))]
internal sealed class PluginEditorConditionSet :
    DeviceComponentBuilder,
    IRegistersRoutablesAgainstChannelDrivers
{
    #region - Fields - 
    
    /// <summary>
    /// Supplied by MEF composition after construction, so it is null until imports are satisfied
    /// and must not be used from the constructor.
    /// </summary>
    [Import]
    private ILooksUpAudioRoutablesByChannel routableLookup;

    [Import]
    private IBuildsAudioRoutables routableBuilder;

    /// <summary>
    /// Shared singleton registry, so registrations made here are visible to every other user of
    /// DanteIoRegistry.Instance.
    /// </summary>
    private readonly DanteIoRegistry ioRegistry = DanteIoRegistry.Instance;

    private static readonly SeverityTraceSource trace =
        new("RoutablesToChannelDriversAutoRegister", SourceLevels.Information);

    #endregion // Fields


    /// <summary>
    /// Registers channel drivers to the routables registry
    /// if the device is ready for routing.
    /// </summary>
    private void RegisterInitialRoutables(DanteRoutingDeviceHost routingDeviceHost)
    {
        // A null host fails the assertion here, and the dereference on the next line would then
        // throw.
        PriroraAssert.Assert(
            routingDeviceHost is not null,
            "danteRoutingDeviceHost != null");

        var deviceDriver = routingDeviceHost.DeviceDriver;
        // With no device driver there are no channel drivers to register, so registration is
        // skipped without raising the event.
        if (deviceDriver is null)
        {
            return;
        }

        trace.TraceEvent(
            TraceEventType.Verbose,
            0,
            "Performing initial registration of routables against " +
            "audio channel drivers for " + deviceDriver.Name);

        IDanteAudioSource[] sources;
        IDanteAudioDest[] dests;

        // The driver collections are disposed when each block ends, so the dictionary and key
        // array are built inside it and only the copied keys outlive it.
        using (var inputDrivers = deviceDriver.GetInputAudioChannelDrivers())
        {
            // ToDictionary throws if two channel drivers resolve to the same source, and First
            // throws if a driver has no net components.
            var sourceComponents = inputDrivers.RoutingMappedChannels.ToDictionary(
                LookupAudioSource,
                channelDriver => channelDriver.NetComponents.First());

            // Sources are registered before destinations, and the event is raised only after both,
            // so listeners see a complete registry.
            ioRegistry.Sources.RegisterRange(sourceComponents);
            sources = sourceComponents.Keys.ToArray();
        }

        using (var outputDrivers = deviceDriver.GetOutputAudioChannelDrivers())
        {
            var destComponents = outputDrivers.RoutingMappedChannels.ToDictionary(
                LookupAudioDest,
                channelDriver => channelDriver.NetComponents.First());

            ioRegistry.Dests.RegisterRange(destComponents);
            dests = destComponents.Keys.ToArray();
        }

        RaiseRegisteredRoutablesAgainstDevice(
            new DeviceAudioSourcesAndDestsEventArgs(deviceDriver, sources, dests));
    }


    /// <summary>
    /// Manages the case of channel assignments changing in
    /// that the routables co-locating such channels need to
    /// be updated as well.
    /// </summary>
    private void UpdateChangedRoutables(
        DanteRoutingDeviceHost routingDeviceHost,
        DanteDeviceIO[] changedChannelDrivers)
    {
        var routingDevice = routingDeviceHost.RoutingDevice;
        // Stops only when the device has valid channels but no routables exist and building them
        // fails; a device without valid channels still goes on to update the registry.
        if (routingDevice.HasValidChannels &&
            !routableBuilder.HasBuiltAudioRoutablesForDevice(routingDevice) &&
            !routableBuilder.TryBuildRoutingObjects(routingDevice))
        {
            return;
        }

        var deviceDriver = routingDeviceHost.DeviceDriver;

        // The same changed drivers are processed twice, once filtered as inputs against sources
        // and once as outputs against destinations.
        var changedSources = DiskSetConditionSet.PublishAssistant(
            changedChannelDrivers,
            IoStyle.Input,
            ioRegistry.Sources,
            LookupAudioSourceForChannel).ToArray();

        var changedDests = DiskSetConditionSet.PublishAssistant(
            changedChannelDrivers,
            IoStyle.Output,
            ioRegistry.Dests,
            LookupAudioDestForChannel).ToArray();

        trace.TraceEvent(
            TraceEventType.Verbose,
            0,
            $"Processed changed routing channel assignments for " +
            $"{deviceDriver.Name}, changed sources count: {changedSources.Length}, " +
            $"changed dests count: {changedDests.Length}");

        // Listeners are not notified when nothing changed, unlike initial registration, which
        // always raises the event even with empty arrays.
        if (changedSources.Any() || changedDests.Any())
        {
            RaiseRegisteredRoutablesAgainstDevice(
                new DeviceAudioSourcesAndDestsEventArgs(
                    deviceDriver, changedSources, changedDests));
        }
    }


    #region - IRegistersRoutablesAgainstChannelDrivers -
    
    /// <summary>
    /// Occurs when routable I/O registration has occurred
    /// against a device driver.
    /// </summary>
    public event EventHandler<
        DeviceAudioSourcesAndDestsEventArgs>
        RegisteredRoutablesAgainstDevice;

    #endregion // IRegistersRoutablesAgainstChannelDrivers
    #region - DeviceComponentBuilder -
    
    /// <summary>
    /// Registers routables against channel drivers whenever
    /// a Dante device is added.
    /// </summary>
    /// <param name="danteDeviceDriver">The Dante device driver.</param>
    protected override void HandleDeviceAdded(
        DanteDeviceDriver danteDeviceDriver)
    {
        // Base handling runs first, before this class subscribes or registers anything for the
        // device.
        base.HandleDeviceAdded(danteDeviceDriver);

        // connect the channel assignment changed event, so that
        // routables to channel driver mappings reflect changes
        // to the device routing channel assignments
        var routingDeviceHost = danteDeviceDriver.DanteRoutingDeviceHost;
        // Subscribing before the readiness check means a device that is not yet ready is still
        // registered later, through the assignment-changed path.
        routingDeviceHost.RoutingChannelAssignmentsChanged += OnRoutingChannelAssignmentsChanged;

        if (routingDeviceHost.IsReadyForAudioRouting)
        {
            RegisterInitialRoutables(routingDeviceHost);
        }
    }


    /// <summary>
    /// Stops handling channel assignment changes of the Dante device.
    /// </summary>
    /// <param name="danteDeviceDriver">The Dante device driver.</param>
    protected override void HandleDeviceRemoved(
        DanteDeviceDriver danteDeviceDriver)
    {
        // The handler is detached from the same host it was attached to, so removed devices stop
        // updating the shared registry.
        base.HandleDeviceRemoved(danteDeviceDriver);

        // unhook the channel assignment changed event, so that
        // we no longer handle that event
        danteDeviceDriver.DanteRoutingDeviceHost
            .RoutingChannelAssignmentsChanged -= OnRoutingChannelAssignmentsChanged;
    }

    #endregion // DeviceComponentBuilder
    #region - Utilities -

    /// <summary>
    /// Occurs when connected drivers have changed on a
    /// Dante device.
    /// </summary>
    /// <remarks>
    /// This upkeeps the device I/O registry.
    /// </remarks>
    private void OnRoutingChannelAssignmentsChanged(
        object? sender,
        ChannelDriversEventArgs eventArgs) =>
        UpdateChangedRoutables((DanteRoutingDeviceHost)sender!,
            eventArgs.ChannelDrivers);

    /// <summary>
    /// Raises <see cref="RegisteredRoutablesAgainstDevice"/>.
    /// </summary>
    private void RaiseRegisteredRoutablesAgainstDevice(
        DeviceAudioSourcesAndDestsEventArgs eventArgs) =>
        RegisteredRoutablesAgainstDevice?.Invoke(this, eventArgs);

    
    /// <summary>
    /// Looks up the audio source for a channel driver.
    /// </summary>
    /// <param name="channelDriver">
    /// The channel driver to be looked up.
    /// </param>
    private IDanteAudioSource LookupAudioSource(
        DanteDeviceIO channelDriver) =>
        routableLookup.LookupAudioSource(
            channelDriver.RoutingChannel as PRIRORA.DanteDotNet.Routing.TxChannel);

    /// <summary>
    /// Looks up the audio dest for a channel driver.
    /// </summary>
    /// <param name="channelDriver">
    /// The channel driver to be looked up.
    /// </param>
    private IDanteAudioDest LookupAudioDest(
        DanteDeviceIO channelDriver) =>
        routableLookup.LookupAudioDest(
            channelDriver.RoutingChannel as PRIRORA.DanteDotNet.Routing.RxChannel);


    /// <summary>
    /// Converts a <see cref="SolteRen.Routing.Channel"/> to a
    /// <see cref="IDanteAudioSource"/> using <see cref="routableLookup"/>.
    /// </summary>
    private IDanteAudioSource LookupAudioSourceForChannel(
        SolteRen.Routing.Channel channel) =>
        routableLookup.LookupAudioSource(
            (PRIRORA.DanteDotNet.Routing.TxChannel)channel);


    /// <summary>
    /// Converts a <see cref="SolteRen.Routing.Channel"/> to a
    /// <see cref="IDanteAudioDest"/> using <see cref="routableLookup"/>.
    /// </summary>
    private IDanteAudioDest LookupAudioDestForChannel(
        SolteRen.Routing.Channel channel) =>
        routableLookup.LookupAudioDest(
            (PRIRORA.DanteDotNet.Routing.RxChannel)channel);

    #endregion Utilities
}

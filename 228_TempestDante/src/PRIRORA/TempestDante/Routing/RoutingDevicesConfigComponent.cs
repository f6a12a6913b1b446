/*
 * Relays routing-device lifecycle events to overridable hooks for derived classes. Once
 * composition has satisfied the part's imports, it listens on Devices for device creation and
 * destruction. Each created device gets its channel-validity, reopening and closing events routed
 * to the matching virtual hook. Each destroyed device is unhooked before its deregistration hook
 * runs. The default hooks only assert a non-null device.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.Routing {

public abstract class RoutingDevicesConfigComponent : System.ComponentModel.Composition.IPartImportsSatisfiedNotification
{
    protected RoutingDevicesConfigComponent()
    {
    }

    /// <summary>
    /// Subscription waits for this composition callback rather than running in the constructor.
    /// </summary>
    void System.ComponentModel.Composition.IPartImportsSatisfiedNotification.OnImportsSatisfied()
    {
        SubscribeToDevices();
    }

    private void SubscribeToDevices()
    {
        Devices.DeviceCreated   += HandleDeviceCreated;
        Devices.DeviceDestroyed += HandleDeviceDestroyed;
    }

    private void RegisterDeviceEvents(RoutingDevice routingDevice)
    {
        PriroraAssert.Assert(routingDevice != null);

        // The handlers are instance methods, so the matching -= calls remove exactly these
        // delegates; registering the same device twice would make each hook run twice per event.
        routingDevice.HasValidChannelsChanged += HandleHasValidChannelsChanged;
        routingDevice.Reopening               += HandleReopening;
        routingDevice.Closing                 += HandleClosing;
    }

    private void DeregisterDeviceEvents(RoutingDevice routingDevice)
    {
        PriroraAssert.Assert(routingDevice != null);

        routingDevice.HasValidChannelsChanged -= HandleHasValidChannelsChanged;
        routingDevice.Reopening               -= HandleReopening;
        routingDevice.Closing                 -= HandleClosing;
    }

/// <summary>
/// The virtual hooks do nothing beyond the null assertion, so a derived class overrides only those
/// it needs.
/// </summary>
protected virtual void HandleRoutingDeviceRegistered(RoutingDevice routingDevice)
{
    PriroraAssert.Assert(routingDevice != null);
} // HandleRoutingDeviceRegistered()

protected virtual void HandleRoutingDeviceDeregistered(RoutingDevice routingDevice)
{
    PriroraAssert.Assert(routingDevice != null);
} // HandleRoutingDeviceDeregistered()

protected virtual void HandleDeviceReopening(RoutingDevice routingDevice)
{
    PriroraAssert.Assert(routingDevice != null);
} // HandleDeviceReopening()

protected virtual void HandleDeviceClosing(RoutingDevice routingDevice)
{
    PriroraAssert.Assert(routingDevice != null);
} // HandleDeviceClosing()

protected virtual void HandleDeviceHasValidChannelsChanged(RoutingDevice routingDevice)
{
    PriroraAssert.Assert(routingDevice != null);
} // HandleDeviceHasValidChannelsChanged()

/// <summary>
/// The registration hook runs before the device's events are attached, so it sees the device before
/// any channel, reopening or closing hook for it.
/// </summary>
private void HandleDeviceCreated(object sender, RoutingDeviceEventArgs e)
{
    var routingDevice = e.RoutingDevice;
    HandleRoutingDeviceRegistered(routingDevice);
    RegisterDeviceEvents           (routingDevice);
} // HandleDeviceCreated()

/// <summary>
/// This reverses the creation order: events are detached first, so no hook fires for a device after
/// its deregistration hook.
/// </summary>
private void HandleDeviceDestroyed(object sender, RoutingDeviceEventArgs e)
{
    var routingDevice = e.RoutingDevice;
    DeregisterDeviceEvents         (routingDevice);
    HandleRoutingDeviceDeregistered(routingDevice);
} // HandleDeviceDestroyed()
/// <summary>
/// The cast is valid because these private handlers are attached only to RoutingDevice instances;
/// any other sender would throw InvalidCastException.
/// </summary>
private void HandleReopening (object sender, EventArgs e)
{
    HandleDeviceReopening((RoutingDevice)sender);
} // HandleReopening()

private void HandleClosing(object sender, EventArgs e)
{
    HandleDeviceClosing((RoutingDevice)sender);
} // HandleClosing()

private void HandleHasValidChannelsChanged(object sender, EventArgs e)
{
    HandleDeviceHasValidChannelsChanged((RoutingDevice)sender);
} // HandleHasValidChannelsChanged()

} // class RoutingDevicesConfigComponent

} // namespace PRIRORA.TempestDante.Routing

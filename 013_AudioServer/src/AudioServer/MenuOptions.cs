/*
 * Caches GenericParameterSettings per device index and parameter id, fed only by
 * CustomOscDeviceSettings.ParameterSettingsChanged. Each update is re-announced through this
 * class's own ParameterSettingsChanged event, which carries the device index. GetParameterSettings
 * reads the cache, so it returns null until an update for that device has arrived.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl;
using PRIRORA.OscControl.Assigner;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.AudioServer.OscControl;

namespace AudioServer;

/// <summary>
/// Stores the mapping between DeviceParameterIds and led colours
/// </summary>
static class MenuOptions
{
    private static readonly SeverityTraceSource Trace = new SeverityTraceSource("GenericDeviceParameterSettingsTracker");
    /// <summary>
    /// The outer key is the device index; each inner table starts as a copy of the first update's
    /// map for that device.
    /// </summary>
    private static readonly Dictionary<int, Dictionary<DeviceParameterId, GenericParameterSettings>> deviceParameterColourByDevice = new Dictionary<int, Dictionary<DeviceParameterId, GenericParameterSettings>>(1);

    static MenuOptions()
    {
        // The static constructor runs on first use of the class, so updates raised before then are
        // not captured.
        CustomOscDeviceSettings.ParameterSettingsChanged += OnParameterSettingsChanged;
    }

    private static void OnParameterSettingsChanged(object sender, OscGenericParameterSettingsEventArgs e)
    {
        Dictionary<DeviceParameterId, GenericParameterSettings> existingSettings;
        if (deviceParameterColourByDevice.TryGetValue(e.DeviceIndex, out existingSettings))
        {
            // Later updates merge by key: entries are added or overwritten, never removed.
            foreach (var kvp in e.ParameterSettingsByParameterId)
            {
                existingSettings[kvp.Key] = kvp.Value;
            }
        }
        else
        {
            deviceParameterColourByDevice[e.DeviceIndex] = new Dictionary<DeviceParameterId, GenericParameterSettings>(e.ParameterSettingsByParameterId);
        }

        // Copying the delegate first keeps a concurrent unsubscribe from nulling it between the
        // check and the call; the sender is always null.
        var settingsEvent = ParameterSettingsChanged;
        if (settingsEvent != null)
            settingsEvent(null, new OscDeviceIndexEventArgs(e.DeviceIndex));
    }

    public static event EventHandler<OscDeviceIndexEventArgs> ParameterSettingsChanged;

    public static GenericParameterSettings GetParameterSettings(int deviceIndex, DeviceParameterId parameterId)
    {
        Dictionary<DeviceParameterId, GenericParameterSettings> deviceIdsToLedColours;

        if (deviceParameterColourByDevice.TryGetValue(deviceIndex, out deviceIdsToLedColours) &&
            deviceIdsToLedColours.TryGetValue(parameterId, out var value))
        {
            return value;
        }

        Trace.TraceEvent(TraceEventType.Information, 0, $"Could not find a colour for device {deviceIndex}, parameterId {parameterId}.");

        return null;
    }
}

/*
 * Takes device settings as input and, for each entry, either clears the device at that host index
 * or forces the described device onto the host through the device manager. Each entry is handled
 * on its own, so a failure in one is logged and the rest still run. Clears are reported to
 * displays as status messages, while forces are only logged.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace BulkIO.GenericControl
{
  internal sealed class SetDeviceAssignerFunction : AssignerFunction
  {
    public const int DefaultIndex = 0;
    private readonly IHostsDevices host;
    private readonly DeviceManager deviceManager;

    public SetDeviceAssignerFunction(AssignerRegularity regularity, int section, int index,
      IHostsDevices host, DeviceManager deviceManager)
      : base("SetDevice", regularity, section, index, DisplayAs.DeviceAssigner, null,
        InputValidity.Warning, OutputValidity.Warning, DisplayUnits.Unit, LedColourType.Red, true)
    {
      this.host = host;
      this.deviceManager = deviceManager;
    }

    private static readonly SeverityTraceSource Log
      = new SeverityTraceSource("SetDeviceAssignerFunction", SourceLevels.Information);

    private static int IndexOrDefault(int? index)
    {
      if (index == null)
        return 0;
      return (int) index;
    }

    /// <summary>
    /// Only DevicesSettingsValueEventArgs is accepted; any other type, including null, throws
    /// ArgumentException before any settings are applied.
    /// </summary>
    protected override void Input(ValueEventArgs valueEventArgs)
    {
      var settingsArgs = valueEventArgs as DevicesSettingsValueEventArgs;
      if (!(valueEventArgs is DevicesSettingsValueEventArgs))
        throw new ArgumentException("Unexpected event args type", "valueEventArgs");

      foreach (var devSettings in settingsArgs.DevicesSettings)
        ApplySettings(devSettings);
    }

    private void ApplySettings(DeviceSettings settings)
    {
      try
      {
        // A classification of None means the slot is emptied; anything else is forced.
        if (settings.Classification.Equals(Classification.None))
          ClearDevice(settings.Index);
        else
          ForceDevice(settings);
      }
      catch (Exception ex)
      {
        // The exception is logged with the settings and not rethrown, so the loop in Input
        // continues.
        Log.TraceEvent(TraceEventType.Error, 0, "Error setting device {0}: {1}", settings, ex);
      }
    }

    private void ForceDevice(DeviceSettings settings)
    {
      // Both outcomes are logged at Information level and nothing is sent to displays.
      if (deviceManager.ForceDevice(settings, host.Id))
      {
        var index = IndexOrDefault(settings.Index);
        Log.TraceEvent(TraceEventType.Information, 0, "Forced \"{0}\" at {1}.{2}",
          settings.Classification, host, index);
      }
      else
      {
        Log.TraceEvent(TraceEventType.Information, 0, "Failed to force \"{0}\" at {1}.{2}",
          settings.Classification, host, IndexOrDefault(settings.Index));
      }
    }

    private void ClearDevice(int? deviceIndex)
    {
      // A null index clears slot 0; an empty slot returns with no message or log.
      var index = (ushort) IndexOrDefault(deviceIndex);
      var existingDevice = host.GetDeviceAtIndex(index);
      if (existingDevice == null)
      {
        return;
      }

      // The description comes from the device read before the clear call.
      var description = string.Format("{0} (\"{1}\")", existingDevice.Classification, existingDevice.Name);
      string successMessage;
      // Success sends a medium-length status message and logs at Information; failure does the
      // same as a warning.
      if (deviceManager.ClearDevice(
        host.Id, index, DeviceCollection.RemovalPolicy.RefusePermanentDevices))
      {
        successMessage = string.Format("Cleared {0} at {1}.{2}",
          description, host, index);

        SendMessage(new MsgEventArgs(successMessage, MsgAssignerArgs.StatusMessageDuration.Medium, Guid.Empty));
        Log.TraceEvent(TraceEventType.Information, 0, successMessage);
        return;
      }
      
      var failMessage = string.Format("Failed to clear \"{0}\"", existingDevice);

      SendMessage(new WarningMsgEventArgs(failMessage, MsgAssignerArgs.StatusMessageDuration.Medium, Guid.Empty));
      Log.TraceEvent(TraceEventType.Warning, 0, failMessage);
    }
  }
}

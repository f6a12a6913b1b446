/*
 * Property-bag function "DevicesSettings" that publishes an array built by
 * ProcessDictionaryRegistryTree.LoadControl over the device collection. The same array is built
 * for the initial value and is rebuilt and republished whenever a device is added or removed. It
 * is also republished on DevicesSettingsValueEventArgs input, which acts as a refresh request.
 */
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace PRIRORA.IODevice.GenericControl
{
  public sealed class PluginCollectionRegistryTree : AssignerFunction
  {
    private readonly ActivatorContextRegistryTree devices;
    public PluginCollectionRegistryTree(AssignerRegularity regularity, int index, int subIndex,
      ActivatorContextRegistryTree devices)
      : base("DevicesSettings", regularity, index, subIndex, DisplayAs.PropertyBag,
        new DevicesSettingsValueEventArgs(ProcessDictionaryRegistryTree.LoadControl(devices).ToArray()),
        InputValidity.Valid, OutputValidity.Valid, DisplayUnits.Text,
        LedColourType.MonoOnly, true)
    {
      this.devices = devices;
      // Both handlers ignore the event details and rebuild the whole array each time.
      this.devices.keywordsCount += OnDeviceAdded;
      this.devices.userDataID += OnDeviceRemoved;
    }
    private static readonly SeverityTraceSource trace =
      new SeverityTraceSource("DevicesSettingsAssignerFunction", true);
    private void PublishSettings()
    {
      SendToDisplays(
        new DevicesSettingsValueEventArgs(ProcessDictionaryRegistryTree.LoadControl(devices).ToArray()));
    }
    private void OnDeviceAdded(object sender, System.EventArgs e)
    {
      trace.TraceEvent(TraceEventType.Verbose, 0,
        "{0} has been notified that hosted devices have changed", Id);
      PublishSettings();
    }
    private void OnDeviceRemoved(object sender, PRIRORA.IODevice.DeviceEventArgs e)
    {
      trace.TraceEvent(TraceEventType.Verbose, 0,
        "{0} has been notified that a hosted device has been removed.", Id);
      PublishSettings();
    }
    protected override void Input(ValueEventArgs e)
    {
      // This trace is written for every input, including input that is then ignored.
      trace.TraceEvent(TraceEventType.Verbose, 0,
        "{0} got request to refresh", Id);
      // Input of any other type is ignored.
      if (e is DevicesSettingsValueEventArgs)
        PublishSettings();
    }
  }
}

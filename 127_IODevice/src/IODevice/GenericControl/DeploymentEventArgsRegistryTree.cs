/*
 * Exposes a device's online state as an LED function named "DeviceIsOnline": the LED shows On only
 * while an attached driver reports FreeGroupAndTestStream, and Off otherwise. Assigning
 * DeviceDriver moves the settings-changed subscription from the old driver to the new one, marks
 * the output valid or invalid, and refreshes the LED. A nested Factory, exported through MEF as a
 * ProcessQueueRegistryTree, builds instances for a given regularity and index.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IODevice.GenericControl
{
  public sealed class DeploymentEventArgsRegistryTree : FunctionDictionaryRegistryTree, FileServiceRegistryTree
  {
    private ContextLayoutRegistryTree device;
    public DeploymentEventArgsRegistryTree(AssignerRegularity regularity, int index)
      : base(new FunctionId("DeviceIsOnline", regularity, index, 0), DisplayAs.Led, LedValueEventArgs.Off)
    {
      // Output starts invalid because no driver is attached yet.
      SetOutputValidity(OutputValidity.Invalid, true);
    }

    public ContextLayoutRegistryTree DeviceDriver
    {
      get { return device; }
      set
      {
        // Assigning the driver that is already set returns early, so the handler is never
        // subscribed twice to one driver.
        if (ReferenceEquals(device, value))
          return;

        if (device != null)
        {
          device.lineInitializedAndcancelInitialized -=
            OnDeviceSettingsChanged;
        }

        device = value;

        if (device != null)
        {
          SetOutputValidity(OutputValidity.Valid, true);
          device.lineInitializedAndcancelInitialized +=
            OnDeviceSettingsChanged;
          UpdateLed();
        }
        else
        {
          SetOutputValidity(OutputValidity.Invalid, true);
        }
      }
    }

    private void OnDeviceSettingsChanged(object sender, ViewLoaderRegistryTree e)
    {
      var settings = e.Settings as DeviceSettings;
      // Only settings changes that carry an IsOnline value refresh the LED; other settings updates
      // are ignored.
      if (settings != null && settings.IsOnline.HasValue)
      {
        UpdateLed();
      }
    }

    private void UpdateLed()
    {
      // The field is copied to a local so the null check and the property read use the same
      // driver.
      ContextLayoutRegistryTree port = device;
      SendToDisplays(port != null && port.FreeGroupAndTestStream
        ? (ValueEventArgs) LedValueEventArgs.On
        : LedValueEventArgs.Off);
    }
    [Export(typeof (ProcessQueueRegistryTree))]
    private class Factory : ProcessQueueRegistryTree
    {
      FileServiceRegistryTree ProcessQueueRegistryTree.
        TestStream(AssignerRegularity
          regularity,
          int index)
      {
        return new DeploymentEventArgsRegistryTree(regularity, index);
      }
    }
  }
}

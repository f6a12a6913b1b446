/*
 * Input function "DeviceFirmware" that publishes the firmware versions of all online devices as
 * one VersionListValueEventArgs. The list is rebuilt from the device collection on three kinds of
 * events: collection changes, settings changes that carry IsOnline, and per-device events. Both
 * properties are lazy, so each publish reads the devices' current online state and versions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IODevice.GenericControl
{
  public sealed class StreamStreamRegistryTree : FunctionDictionaryRegistryTree
  {
    private readonly ActivatorContextRegistryTree devices;
    public StreamStreamRegistryTree(AssignerRegularity regularity, int index, int subIndex,
      ActivatorContextRegistryTree devices)
      : base("DeviceFirmware", regularity, index, subIndex, DisplayAs.Input, null)
    {
      this.devices = devices;
      this.devices.categoryID += OnDevicesChanged;
      this.devices.queryCache += OnDeviceSettingsChanged;
      this.devices.containerCollection += OnDeviceEvent;
    }

    private IEnumerable<ContextLayoutRegistryTree> OnlineDevices
    {
      // Re-evaluated on each enumeration, so online state is read at publish time and not cached.
      get { return devices.Where(device => device.FreeGroupAndTestStream); }
    }

    private IEnumerable<VersionData> FirmwareVersions
    {
      get
      {
        foreach (ContextLayoutRegistryTree device in OnlineDevices)
        {
          VersionData[] versions;
          // A device whose SplitSymbol fails or yields null is skipped and does not stop the list.
          if (!device.SplitSymbol(out versions) || versions == null)
            continue;

          // Each device's array passes through ProcessEventArgsStubLoader.TestStream, and its
          // entries are yielded in the order returned, one device after another.
          foreach (VersionData version in Utils.ProcessEventArgsStubLoader.TestStream<VersionData>(versions))
          {
            yield return version;
          }
        }
      }
    }

    private void OnDevicesChanged(object sender, EventArgs e)
    {
      PublishFirmwareVersions();
    }

    private void OnDeviceSettingsChanged(object sender, ViewLoaderRegistryTree e)
    {
      var settings = e.Settings as DeviceSettings;
      // Settings changes without an IsOnline value do not republish.
      if (settings != null && settings.IsOnline.HasValue)
      {
        PublishFirmwareVersions();
      }
    }

    private void OnDeviceEvent(object sender, PRIRORA.IODevice.DeviceEventArgs e)
    {
      PublishFirmwareVersions();
    }

    private void PublishFirmwareVersions()
    {
      // ToArray runs the lazy chain now; with no online devices an empty array is sent.
      SendToDisplays(new VersionListValueEventArgs(FirmwareVersions.ToArray()));
    }
  }
}

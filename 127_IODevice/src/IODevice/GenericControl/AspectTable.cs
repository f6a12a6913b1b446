/*
 * Publishes one flat array of version data, gathered from the devices in a DeviceLoader, through a
 * text-displayed assigner function named "DeviceFirmware". The constructor subscribes to three of
 * the loader's events, and each of them republishes the whole list. Settings changes republish
 * only when they carry DeviceSettings with a known online state. Versions is evaluated lazily each
 * time ToArray runs, so every publish reflects the devices as they are at that moment. The
 * constructor itself publishes nothing, so the initial value stays null until the first event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
using OurDeviceEventArgs = PRIRORA.IODevice.DeviceEventArgs;

namespace PRIRORA.IODevice.GenericControl
{
    /// <summary>
    /// Assigner function provider that provides data about device firmware versions.
    /// </summary>
    public sealed class AspectTable : ProcessTree
    {
        #region Private Fields
        private readonly DeviceLoader devices;
        #endregion
        
        public AspectTable(AssignerRegularity handler, int child, int index, DeviceLoader devices)
            : base("DeviceFirmware", handler, child, index, DisplayAs.Text, null)
        {
            this.devices = devices;
            this.devices.nameHandle += OnDevicesChanged;
            this.devices.firstVersion += OnSettingsChanged;
            this.devices.nameLength += OnDeviceEvent;
        }

        void OnDevicesChanged(object sender, EventArgs e)
        {
            PublishVersions();
        }

        void OnSettingsChanged(object sender, FormEditor e)
        {
            var settings = e.Settings as DeviceSettings;
            // Other settings types, and DeviceSettings whose IsOnline is null, leave the published
            // list as it was.
            if (settings != null && settings.IsOnline.HasValue)
                PublishVersions();
        }

        void OnDeviceEvent(object sender, OurDeviceEventArgs e)
        {
            PublishVersions();
        }

        void PublishVersions()
        {
            SendToDisplays(new VersionListValueEventArgs(Versions.ToArray()));
        }

        IEnumerable<TeltanexToken> IncludedDevices
        {
            get
            {
                return devices.Where(IsIncluded);
            }
        }

        static bool IsIncluded(TeltanexToken device)
        {
            // Only devices whose QuoteAction is true contribute versions.
            return device.QuoteAction;
        }

        IEnumerable<VersionData> Versions
        {
            get
            {
                foreach (var device in IncludedDevices)
                {
                    VersionData[] versions;
                    // A device adds nothing when AddSolution returns false or yields a null array,
                    // and the loop moves on to the next device.
                    if (!device.AddSolution(out versions))
                        continue;
                    if (versions == null)
                        continue;

                    // Each device's array passes through PaneTokenPaneSite.RebuildNode, and the
                    // results of all devices are concatenated in device order.
                    foreach (var version in PaneTokenPaneSite.RebuildNode(versions))
                    {
                        yield return version;
                    }
                }
            }
        }
    }
}

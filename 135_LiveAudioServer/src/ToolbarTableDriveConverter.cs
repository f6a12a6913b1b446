/*
 * Records which Dante device is configured on each blacklight port and forwards configured-device
 * events to the base converter only for ports in bridge mode. Devices are recorded by port index
 * from ConfiguredBridgeDeviceDetector events, and the record is removed on device deletion. When a
 * port's mode changes to bridge, the emulator is loaded for that port's device. Otherwise the
 * device's node is deleted, unless the same device is recorded on another port with a different
 * mode. ExtractPackage repeats that deletion check for every port. The per-port array is null
 * until the port drivers are built; every handler returns early until then, and all of them lock
 * on that array.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class ToolbarTableDriveConverter : DeviceScopeDriveConverter
    {
        private readonly BlacklightPortDriversManager portDriversManager;
        /// <summary>
        /// Indexed by port index. It is also the lock object, so it must not be replaced while it
        /// is being used.
        /// </summary>
        private DanteDeviceDriver[] deviceDriversByPort;
        [ImportingConstructor]
        private ToolbarTableDriveConverter(BlacklightPortDriversManager portDriversManager, ConfiguredBridgeDeviceDetector bridgeDeviceDetector) : base(CoreComponentsImporter.DomainsManager, new List<ConfiguredDeviceDetector> { bridgeDeviceDetector })
        {
            this.portDriversManager = portDriversManager;
            this.portDriversManager.AddPortDriversBuiltHandlerOrCall(OnPortDriversBuilt);
        }

        /// <summary>
        /// Returns the default mode when there is no manager or the index is past the last driver.
        /// </summary>
        private BlacklightPortMode GetPortMode(int portIndex)
        {
            if (portDriversManager == null)
            {
                return default(BlacklightPortMode);
            }
            if (portDriversManager.AllPrimaryBlacklightPortDrivers.Length <= portIndex)
            {
                return default(BlacklightPortMode);
            }
            return portDriversManager.AllPrimaryBlacklightPortDrivers[portIndex].ConfiguredBlacklightPortMode.BlacklightPortMode;
        }

        private void OnPortDriversBuilt(object sender, EventArgs e)
        {
            // The array is sized by the number of primary drivers and is indexed by each driver's
            // IndexInRange.
            deviceDriversByPort = new DanteDeviceDriver[portDriversManager.AllPrimaryBlacklightPortDrivers.Length];
            lock (deviceDriversByPort)
            {
                foreach (var primaryBlacklightPortDriver in portDriversManager.AllPrimaryBlacklightPortDrivers)
                {
                    deviceDriversByPort[primaryBlacklightPortDriver.IndexInRange] = null;
                    primaryBlacklightPortDriver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged += OnBlacklightPortModeChanged;
                }
            }
        }

        /// <summary>
        /// Scans every other slot without stopping early. It returns true if any slot holds the
        /// same driver instance under a mode different from portMode.
        /// </summary>
        private bool IsDeviceOnOtherPortWithDifferentMode(int portIndex, DanteDeviceDriver deviceDriver, BlacklightPortMode portMode)
        {
            bool foundOtherPortWithDifferentMode = false;
            if (deviceDriversByPort != null)
            {
                // Callers already hold this lock, and C# lock is re-entrant on the same thread, so
                // taking it again here does not deadlock.
                lock (deviceDriversByPort)
                {
                    for (int i = 0; i < deviceDriversByPort.Length; i++)
                    {
                        if (i != portIndex && ReferenceEquals(deviceDriversByPort[i], deviceDriver) && GetPortMode(i) != portMode)
                        {
                            foundOtherPortWithDifferentMode = true;
                        }
                    }
                }
            }
            return foundOtherPortWithDifferentMode;
        }

        private void OnBlacklightPortModeChanged(object sender, EventArgs e)
        {
            if (deviceDriversByPort == null)
            {
                return;
            }
            lock (deviceDriversByPort)
            {
                if (!(e is BlacklightPortModeEventArgs blacklightPortModeEventArgs))
                {
                    return;
                }
                // The event carries a port number, which is converted to the array's index.
                int num = AssignerRegularityHelper.ToIndex(AssignerRegularity.BlacklightPort, blacklightPortModeEventArgs.PortNumber);
                // A port with no recorded device needs no action.
                if (deviceDriversByPort[num] == null)
                {
                    return;
                }
                BlacklightPortMode enumValue = blacklightPortModeEventArgs.EnumValue;
                // A switch into bridge mode loads the emulator. A switch to any other mode deletes
                // the node, unless another port holding the same device has a different mode.
                if (enumValue.IsBridgeMode())
                {
                    LoadEmulator(deviceDriversByPort[num]);
                    return;
                }
                if (IsDeviceOnOtherPortWithDifferentMode(num, deviceDriversByPort[num], enumValue))
                {
                    return;
                }
                DeleteNode(deviceDriversByPort[num]);
            }
        }

        protected override void ExtractPackage()
        {
            if (deviceDriversByPort != null)
            {
                lock (deviceDriversByPort)
                {
                    for (int i = 0; i < deviceDriversByPort.Length; i++)
                    {
                        BlacklightPortMode blacklightPortMode = GetPortMode(i);
                        DanteDeviceDriver danteDeviceDriver = deviceDriversByPort[i];
                        // A slot is skipped when it has no device, is in bridge mode, is one for
                        // which ViewXmlFile returns true, or holds a device that is shared with a
                        // port of a different mode.
                        if (danteDeviceDriver == null || blacklightPortMode.IsBridgeMode() || ViewXmlFile(danteDeviceDriver) || IsDeviceOnOtherPortWithDifferentMode(i, danteDeviceDriver, blacklightPortMode))
                        {
                            continue;
                        }
                        DeleteNode(danteDeviceDriver);
                    }
                }
            }
        }

        protected override void ViewConfig(object sender, ConfiguredDualDomainDeviceEventArgs e)
        {
            if (deviceDriversByPort != null)
            {
                lock (deviceDriversByPort)
                {
                    // TdmPortNumber is 1-based, so TDM port 1 maps to index 0.
                    int num = e.DeviceConfiguration.TdmPortNumber - 1;
                    // The device is recorded whatever the port's mode, so a later switch to bridge
                    // mode can load it.
                    deviceDriversByPort[num] = e.DanteDevice;
                    // The base converter handles the event only when the port is in bridge mode.
                    if (GetPortMode(num).IsBridgeMode())
                    {
                        base.ViewConfig(sender, e);
                    }
                }
            }
        }

        /// <summary>
        /// This is the same recording and bridge-only forwarding as ViewConfig, for the other
        /// configured-device event.
        /// </summary>
        protected override void NavigatePath(object sender, ConfiguredDualDomainDeviceEventArgs e)
        {
            if (deviceDriversByPort != null)
            {
                lock (deviceDriversByPort)
                {
                    int num = e.DeviceConfiguration.TdmPortNumber - 1;
                    deviceDriversByPort[num] = e.DanteDevice;
                    if (GetPortMode(num).IsBridgeMode())
                    {
                        base.NavigatePath(sender, e);
                    }
                }
            }
        }

        protected override void DeleteEditor(object sender, DanteDeviceEventArgs e)
        {
            if (deviceDriversByPort != null)
            {
                lock (deviceDriversByPort)
                {
                    // Every slot holding this device is cleared, because one device can be
                    // recorded on several ports.
                    for (int i = 0; i < deviceDriversByPort.Length; i++)
                    {
                        if (ReferenceEquals(deviceDriversByPort[i], e.DanteDevice))
                        {
                            deviceDriversByPort[i] = null;
                        }
                    }
                    // The base handler runs while the lock is still held.
                    base.DeleteEditor(sender, e);
                }
            }
        }
    }
}

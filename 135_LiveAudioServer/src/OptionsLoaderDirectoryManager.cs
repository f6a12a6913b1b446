/*
 * Tracks which Dante device is configured on each blacklight port, and lets the base handling for
 * a device run only when that port's mode suits it. An array with one slot per primary port driver
 * is created when the drivers are built. Until then every handler here returns without effect;
 * afterwards the array is used as the lock around its reads and writes. Device events fill or
 * clear slots. Mode changes and InsertFile send a device to NavigateAssembly when its port is in a
 * bridge mode, and to CopyNetwork otherwise, unless another port holding the same device is in a
 * different mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (IServerBootstrapComponent))]
    sealed class OptionsLoaderDirectoryManager :
        QueueStreamDirectoryManager
    {
        private readonly PRIRORA.Blacklight.BlacklightPortDriversManager portDriversManager;

        private DanteDeviceDriver[] portDevices;

        [ImportingConstructor]
        private OptionsLoaderDirectoryManager
            (PRIRORA.Blacklight.BlacklightPortDriversManager portDriversManager, PRIRORA.Blacklight.Bridge.Config.ConfiguredBridgeDeviceDetector bridgeDeviceDetector)
            : base(PRIRORA.SolraLor.CoreComponentsImporter.DomainsManager, new List<PRIRORA.DualDomainRouting.ConfiguredDeviceDetector> {bridgeDeviceDetector})
        {
            this.portDriversManager = portDriversManager;
            this.portDriversManager.AddPortDriversBuiltHandlerOrCall(OnPortDriversBuilt);
        }

        /// <summary>
        /// Unavailable covers a missing drivers manager and any index at or beyond the driver
        /// count; for example, with two drivers index 2 gives Unavailable.
        /// </summary>
        private BlacklightPortMode GetPortMode(Int32 portIndex)
        {
            if (portDriversManager == null)
            {
                return BlacklightPortMode.Unavailable;
            }
            if (portDriversManager.AllPrimaryBlacklightPortDrivers.Length <= portIndex)
            {
                return BlacklightPortMode.Unavailable;
            }
            return portDriversManager.AllPrimaryBlacklightPortDrivers[portIndex].ConfiguredBlacklightPortMode.BlacklightPortMode;
        }

        private void OnPortDriversBuilt(object sender, EventArgs e)
        {
            // The new array starts with every slot null, and the loop also subscribes each driver
            // to mode changes.
            portDevices = new DanteDeviceDriver[portDriversManager.AllPrimaryBlacklightPortDrivers.Length];
            lock (portDevices)
            {
                foreach (PRIRORA.Blacklight.PrimaryBlacklightPortDriver driver in portDriversManager.AllPrimaryBlacklightPortDrivers)
                {
                    portDevices[driver.IndexInRange] = null;
                    driver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged += OnBlacklightPortModeChanged;
                }
            }
        }

        /// <summary>
        /// True when a slot other than portIndex holds the same device object and that port's mode
        /// differs from portMode. Example: ports 0 and 1 share device D and port 1 is in a bridge
        /// mode; when port 0 leaves bridge mode the result is true, so CopyNetwork is skipped.
        /// Callers already hold the lock, and C# locks are re-entrant on the same thread.
        /// </summary>
        private bool IsUsedByPortInOtherMode(int portIndex, DanteDeviceDriver device, BlacklightPortMode portMode)
        {
            var result = false;
            if (portDevices != null)
            {
                lock (portDevices)
                {
                    for (Int32 index = 0; index < portDevices.Length; index++)
                    {
                        if (index != portIndex && ReferenceEquals(portDevices[index], device) && GetPortMode(index) != portMode)
                        {
                            result = true;
                        }
                    }
                }
            }
            return result;
        }

        private void OnBlacklightPortModeChanged(object sender, EventArgs e)
        {
            if (portDevices == null)
            {
                return;
            }
            lock (portDevices)
            {
                var args = e as BlacklightPortModeEventArgs;
                if (args == null)
                {
                    return;
                }
                Int32 index = AssignerRegularity.Bp.ToIndex(args.PortNumber);
                // Ports with no recorded device are ignored.
                if (portDevices[index] == null)
                {
                    return;
                }
                BlacklightPortMode portMode = args.EnumValue;
                // Bridge modes go to NavigateAssembly whether or not other ports share the device.
                if (portMode.IsBridgeMode())
                {
                    NavigateAssembly(portDevices[index]);
                    return;
                }
                if (!IsUsedByPortInOtherMode(index, portDevices[index], portMode))
                {
                    CopyNetwork(portDevices[index]);
                }
            }
        }

        protected override void InsertFile()
        {
            if (portDevices != null)
            {
                lock (portDevices)
                {
                    for (Int32 index = 0; index < portDevices.Length; index++)
                    {
                        BlacklightPortMode portMode = GetPortMode(index);
                        DanteDeviceDriver device = portDevices[index];
                        // Unlike the mode-change path, a device is also skipped here when
                        // CloneView returns true.
                        if (device != null && !portMode.IsBridgeMode() && !CloneView(device) && !IsUsedByPortInOtherMode(index, device, portMode))
                        {
                            CopyNetwork(device);
                        }
                    }
                }
            }
        }

        protected override void UncheckBookmark(object sender, PRIRORA.DualDomainRouting.ConfiguredDualDomainDeviceEventArgs e)
        {
            if (portDevices != null)
            {
                lock (portDevices)
                {
                    // TdmPortNumber is 1-based, so port 1 uses slot 0. A number outside 1 to the
                    // array length throws IndexOutOfRangeException.
                    Int32 index = e.DeviceConfiguration.TdmPortNumber - 1;
                    // The device is recorded whatever the mode, so a later change into or out of
                    // bridge mode can act on it; the base handler runs only in bridge mode.
                    portDevices[index] = e.DanteDevice;
                    if (GetPortMode(index).IsBridgeMode())
                    {
                        base.UncheckBookmark(sender, e);
                    }
                }
            }
        }

        protected override void FormatView(object sender, PRIRORA.DualDomainRouting.ConfiguredDualDomainDeviceEventArgs e)
        {
            if (portDevices != null)
            {
                lock (portDevices)
                {
                    // Same handling as UncheckBookmark: the device is recorded at its 1-based
                    // port's slot, and the event goes to the base only in bridge mode.
                    Int32 index = e.DeviceConfiguration.TdmPortNumber - 1;
                    portDevices[index] = e.DanteDevice;
                    if (GetPortMode(index).IsBridgeMode())
                    {
                        base.FormatView(sender, e);
                    }
                }
            }
        }

        protected override void ToggleAssembly(object sender, DanteDeviceEventArgs e)
        {
            if (portDevices != null)
            {
                lock (portDevices)
                {
                    // Every slot holding this device is cleared, since one device can be recorded
                    // on several ports, before the base handler runs inside the lock.
                    for (Int32 index = 0; index < portDevices.Length; index++)
                    {
                        if (ReferenceEquals(portDevices[index], e.DanteDevice))
                        {
                            portDevices[index] = null;
                        }
                    }
                    base.ToggleAssembly(sender, e);
                }
            }
        }
    }
}

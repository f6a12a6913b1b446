/*
 * Tracks which Dante device the bridge detector has configured on each primary Blacklight port.
 * The configuration events ToggleNetwork and EditAssembly are forwarded to the base resolver only
 * while that port is in a bridge mode. AddToolbox clears the device from every port and always
 * forwards. devicesByPort is created by the port-drivers-built handler registered in the
 * constructor; it is the lock for every handler, and until it exists they all return early. When a
 * port changes to a non-bridge mode, or during FindConfig, a device goes to NavigateOptions unless
 * another port in a different mode still holds it; a change to bridge mode sends it to
 * BatchBuildQueue.
 */
using PRIRORA.Blacklight;
using PRIRORA.ConsoleIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib.Collections;
using PRIRORA.UtilsLib.Composition;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Blacklight.Bridge.Config;

namespace LiveAudioServer
{
    /// <summary>
    /// Shared creation policy makes MEF build a single instance for all importers in the container.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class NetworkDatabaseEditor : ToolbarResolverDatabaseEditor
    {
        readonly BlacklightPortDriversManager portDriversManager;
        /// <summary>
        /// Indexed by zero-based port index; a slot is null while no device is recorded for that
        /// port.
        /// </summary>
        DanteDeviceDriver[] devicesByPort;

        [ImportingConstructor]
        private NetworkDatabaseEditor(BlacklightPortDriversManager portDriversManager, ConfiguredBridgeDeviceDetector bridgeDeviceDetector)
            : base(CoreComponentsImporter.DomainsManager, new List<ConfiguredDeviceDetector> { bridgeDeviceDetector })
        {
            this.portDriversManager = portDriversManager;
            // Every handler below relies on the array created in OnPortDriversBuilt, both as its
            // guard and as its lock.
            this.portDriversManager.AddPortDriversBuiltHandlerOrCall(OnPortDriversBuilt);
        }

        /// <summary>
        /// Returns the default mode when the manager is missing or the index is past the last
        /// primary driver, so callers may pass any non-negative index.
        /// </summary>
        BlacklightPortMode GetPortMode(int portIndex)
        {
            if (portDriversManager == null)
                return default(BlacklightPortMode);
            if (portDriversManager.AllPrimaryBlacklightPortDrivers.Length <= portIndex)
                return default(BlacklightPortMode);
            return portDriversManager.AllPrimaryBlacklightPortDrivers[portIndex].
                ConfiguredBlacklightPortMode.BlacklightPortMode;
        }

        void OnPortDriversBuilt(object sender, EventArgs e)
        {
            // The array length is the number of primary drivers, and slots are then indexed by
            // each driver's IndexInRange, which must lie in 0 to length-1 or the store throws.
            devicesByPort = new DanteDeviceDriver[portDriversManager.AllPrimaryBlacklightPortDrivers.Length];
            lock (devicesByPort)
            {
                foreach (var primaryPortDriver in portDriversManager.AllPrimaryBlacklightPortDrivers)
                {
                    devicesByPort[primaryPortDriver.IndexInRange] = null;
                    primaryPortDriver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged += OnPortModeChanged;
                }
            }
        }

        /// <summary>
        /// Returns true only if some other port holds the very same device instance (reference
        /// equality) and that port's current mode differs from portMode. For example, if ports 0
        /// and 2 share a device and port 2 is in another mode, asking about port 0 gives true.
        /// Callers already hold the lock, and Monitor locks are re-entrant, so the nested lock does
        /// not block.
        /// </summary>
        bool IsUsedByPortInOtherMode(int portIndex, DanteDeviceDriver device,
            BlacklightPortMode portMode)
        {
            bool n = false;
            if (devicesByPort != null)
            {
                lock (devicesByPort)
                {
                    for (int q = 0; q < devicesByPort.Length; q++)
                    {
                        if (q != portIndex && ReferenceEquals(devicesByPort[q], device))
                        {
                            if (GetPortMode(q) != portMode)
                                n = true;
                        }
                    }
                }
            }
            return n;
        }

        void OnPortModeChanged(object sender, EventArgs e)
        {
            if (devicesByPort == null)
                return;

            lock (devicesByPort)
            {
                var n = e as BlacklightPortModeEventArgs;
                if (n == null)
                    return;

                // Converts the event's port number into an array index through the Routable
                // regularity helper.
                var m = AssignerRegularityHelper.ToIndex(AssignerRegularity.Routable, n.PortNumber);

                if (devicesByPort[m] == null)
                    return;

                var q = n.EnumValue;

                // Bridge mode takes precedence: the device goes to BatchBuildQueue without the
                // shared-use check.
                if (q.IsBridgeMode())
                {
                    BatchBuildQueue(devicesByPort[m]);
                    return;
                }

                // Otherwise the device is passed on only if no other port holding it is in a
                // different mode.
                if (!IsUsedByPortInOtherMode(m, devicesByPort[m], q))
                {
                    NavigateOptions(devicesByPort[m]);
                }
            }
        }

        protected override void FindConfig()
        {
            if (devicesByPort == null) return;
            lock (devicesByPort)
            {
                for (int i = 0; i < devicesByPort.Length; i++)
                {
                    var m = GetPortMode(i);
                    var d = devicesByPort[i];
                    // Skips empty slots, bridge-mode ports, devices for which ResolveComponent
                    // returns true, and devices shared with a port in another mode.
                    if (d != null && !m.IsBridgeMode() && !ResolveComponent(d) && !IsUsedByPortInOtherMode(i, d, m))
                    {
                        NavigateOptions(d);
                    }
                }
            }
        }

        protected override void ToggleNetwork(object sender,
            ConfiguredDualDomainDeviceEventArgs e)
        {
            if (devicesByPort == null) return;
            lock (devicesByPort)
            {
                // TdmPortNumber is one-based, so port 1 is stored at index 0.
                var tdmPortNum = e.DeviceConfiguration.TdmPortNumber - 1;
                // The device is recorded whatever the mode, so a later mode change can find it,
                // but only bridge-mode ports forward the event to the base class.
                devicesByPort[tdmPortNum] = e.DanteDevice;
                if (GetPortMode(tdmPortNum).IsBridgeMode())
                {
                    base.ToggleNetwork(sender, e);
                }
            }
        }

        protected override void EditAssembly(object sender,
            ConfiguredDualDomainDeviceEventArgs e)
        {
            if (devicesByPort == null) return;
            lock (devicesByPort)
            {
                var tdmPortNum = e.DeviceConfiguration.TdmPortNumber - 1;
                devicesByPort[tdmPortNum] = e.DanteDevice;
                if (GetPortMode(tdmPortNum).IsBridgeMode())
                {
                    base.EditAssembly(sender, e);
                }
            }
        }

        protected override void AddToolbox(object sender, DanteDeviceEventArgs e)
        {
            if (devicesByPort == null) return;
            lock (devicesByPort)
            {
                // Clears every slot holding this device instance, since one device may be recorded
                // on several ports, and then forwards to the base while still holding the lock.
                for (int i = 0; i < devicesByPort.Length; i++)
                {
                    if (ReferenceEquals(devicesByPort[i], e.DanteDevice))
                    {
                        devicesByPort[i] = null;
                    }
                }
                base.AddToolbox(sender, e);
            }
        }
    }
}

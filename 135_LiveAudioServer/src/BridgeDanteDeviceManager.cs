/*
 * Tracks, for each primary Blacklight port driver, the Dante device driver last reported for that
 * port, and passes configured-device events on to the base class only while that port is in a
 * bridge mode. The constructor registers PortDriversBuiltHandler, which creates the slot array and
 * subscribes to each port's mode changes; until then the array is null and every override returns
 * without acting. The array itself is the lock for slot reads and writes. On a mode change, a
 * bridge mode sends the port's device to BuildView; any other mode sends it to ReplaceMenu unless
 * another port in a different mode holds the same device.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace LiveAudioServer
{
    [Export(typeof(PRIRORA.UtilsLib.Platform.Composition.IServerBootstrapComponent))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    sealed class BridgeDanteDeviceManager : DirectoryInvokerOutlineAttribute
    {
        private readonly PRIRORA.Blacklight.BlacklightPortDriversManager blacklightPortDriverManager;
        /// <summary>
        /// One slot per primary port driver, indexed by the driver's IndexInRange; a null slot
        /// means no Dante device has been reported for that port, or the slot has been cleared.
        /// </summary>
        private PRIRORA.TempestDante.IODevice.DanteDeviceDriver[] portDanteDevices;

        [ImportingConstructor]
        private BridgeDanteDeviceManager(PRIRORA.Blacklight.BlacklightPortDriversManager blacklightPortDriverManager, PRIRORA.Blacklight.Bridge.Config.ConfiguredBridgeDeviceDetector configuredBridgeDeviceDetector) : base(CoreComponentsImporter.DomainsManager, new System.Collections.Generic.List<PRIRORA.DualDomainRouting.ConfiguredDeviceDetector> { configuredBridgeDeviceDetector })
        {
            this.blacklightPortDriverManager = blacklightPortDriverManager;

            this.blacklightPortDriverManager.AddPortDriversBuiltHandlerOrCall(PortDriversBuiltHandler);
        }

        private BlacklightPortMode GetModeOfBlacklightPortDriver(int blacklightPortDriverIndex)
        {
            // A missing manager or an index past the end of the driver list yields the enum's
            // default mode instead of throwing.
            if ((object)blacklightPortDriverManager == null) return default(BlacklightPortMode);
            if (blacklightPortDriverManager.AllPrimaryBlacklightPortDrivers.Length <= blacklightPortDriverIndex) return default(BlacklightPortMode);
            return blacklightPortDriverManager.AllPrimaryBlacklightPortDrivers[blacklightPortDriverIndex].ConfiguredBlacklightPortMode.BlacklightPortMode;
        }

        private void PortDriversBuiltHandler(object sender, EventArgs eventArgs)
        {
            // Sized to the current driver count; a new array replaces any earlier one, so all
            // slots start empty.
            portDanteDevices = new PRIRORA.TempestDante.IODevice.DanteDeviceDriver[blacklightPortDriverManager.AllPrimaryBlacklightPortDrivers.Length];

            lock (portDanteDevices)
            {
                foreach (PRIRORA.Blacklight.PrimaryBlacklightPortDriver primaryBlacklightPortDriver in blacklightPortDriverManager.AllPrimaryBlacklightPortDrivers)
                {
                    portDanteDevices[primaryBlacklightPortDriver.IndexInRange] = null;
                    primaryBlacklightPortDriver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged += BlacklightPortModeChangedHandler;
                }
            }
        }

        /// <summary>
        /// Compares devices by reference, skips the port's own slot, and returns false while the
        /// array is null. Example: ports 0 and 2 both hold device D, and port 0 moves to a
        /// non-bridge mode different from port 2's mode, so this returns true and the caller leaves
        /// D alone. Callers already hold the lock, and Monitor locks are re-entrant.
        /// </summary>
        private bool IsUsedByPortInOtherMode(int blacklightPortDriverIndex, PRIRORA.TempestDante.IODevice.DanteDeviceDriver danteDeviceDriver, BlacklightPortMode portMode)
        {
            bool usedByPortInOtherMode = false;
            if (portDanteDevices != null)
                lock (portDanteDevices)
                    for (int i = 0; i < portDanteDevices.Length; i++)
                        if (blacklightPortDriverIndex != i && (object)portDanteDevices[i] == (object)danteDeviceDriver && GetModeOfBlacklightPortDriver(i) != portMode)
                            usedByPortInOtherMode = true;
            return usedByPortInOtherMode;
        }

        private void BlacklightPortModeChangedHandler(object sender, EventArgs eventArgs)
        {
            if (portDanteDevices == null) return;
            lock (portDanteDevices)
            {
                BlacklightPortModeEventArgs blacklightPortModeEventArgs = eventArgs as BlacklightPortModeEventArgs;
                if (blacklightPortModeEventArgs == null) return;

                // The event carries a port number, which the helper converts to a slot index; a
                // port with no reported device has nothing to update.
                int blacklightPortDriverIndex = AssignerRegularityHelper.ToIndex(AssignerRegularity.BlacklightPort, blacklightPortModeEventArgs.PortNumber);
                if (portDanteDevices[blacklightPortDriverIndex] == null) return;

                BlacklightPortMode newBlacklightPortMode = blacklightPortModeEventArgs.EnumValue;
                if (newBlacklightPortMode.IsBridgeMode())
                    BuildView(portDanteDevices[blacklightPortDriverIndex]);
                else
                {
                    if (!IsUsedByPortInOtherMode(blacklightPortDriverIndex, portDanteDevices[blacklightPortDriverIndex], newBlacklightPortMode)) ReplaceMenu(portDanteDevices[blacklightPortDriverIndex]);
                }
            }
        }

        protected override void FreeDevice()
        {
            if (portDanteDevices != null)
                lock (portDanteDevices)
                {
                    for (int i = 0; i < portDanteDevices.Length; i++)
                    {
                        BlacklightPortMode portMode = GetModeOfBlacklightPortDriver(i);
                        PRIRORA.TempestDante.IODevice.DanteDeviceDriver danteDeviceDriver = portDanteDevices[i];
                        // Short-circuit order matters: AddMenuItem runs only for filled slots on
                        // non-bridge ports, and ReplaceMenu runs only when AddMenuItem returns
                        // false and no port in another mode shares the device.
                        if (danteDeviceDriver != null && !portMode.IsBridgeMode() && !AddMenuItem(danteDeviceDriver) && !IsUsedByPortInOtherMode(i, danteDeviceDriver, portMode)) ReplaceMenu(danteDeviceDriver);
                    }
                }
        }

        protected override void ChangeTeltanex(object sender, PRIRORA.DualDomainRouting.ConfiguredDualDomainDeviceEventArgs e)
        {
            if (portDanteDevices != null)
                lock (portDanteDevices)
                {
                    // TdmPortNumber is one-based, so port 1 maps to slot 0. The device is recorded
                    // in every mode so that a later switch to bridge mode can find it, but the
                    // base handler runs only in bridge mode.
                    int blacklightPortDriverIndex = e.DeviceConfiguration.TdmPortNumber - 1;
                    portDanteDevices[blacklightPortDriverIndex] = e.DanteDevice;
                    if (GetModeOfBlacklightPortDriver(blacklightPortDriverIndex).IsBridgeMode())
                        base.ChangeTeltanex(sender, e);
                }
        }

        protected override void JoinDatabase(object sender, PRIRORA.DualDomainRouting.ConfiguredDualDomainDeviceEventArgs e)
        {
            if (portDanteDevices != null)
                lock (portDanteDevices)
                {
                    int blacklightPortDriverIndex = e.DeviceConfiguration.TdmPortNumber - 1;
                    portDanteDevices[blacklightPortDriverIndex] = e.DanteDevice;
                    if (GetModeOfBlacklightPortDriver(blacklightPortDriverIndex).IsBridgeMode()) base.JoinDatabase(sender, e);
                }
        }

        protected override void RebuildEditor(object sender, PRIRORA.TempestDante.IODevice.DanteDeviceEventArgs e)
        {
            if (portDanteDevices != null)
                lock (portDanteDevices)
                {
                    // Clears every slot referring to the removed device, including slots shared by
                    // several ports, before the base class handles the event.
                    for (int i = 0; i < portDanteDevices.Length; i++)
                    {
                        if ((object)portDanteDevices[i] == (object)e.DanteDevice)
                            portDanteDevices[i] = null;
                    }

                    base.RebuildEditor(sender, e);
                }
        }
    }
}

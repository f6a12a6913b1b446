/*
 * Keeps track of which Dante device driver sits behind each primary Blacklight Madi port, and
 * passes device configuration events to the base class only while that port is in bridge mode. The
 * constructor registers OnPortDriversBuilt, which sizes the danteDeviceDrivers array to the
 * primary port count and subscribes to each port's mode changes. Until then the array is null, and
 * every member that reads it returns without acting. SaveToolbar and GenerateBuilder fill slots
 * and RegisterStore clears them. OnPortModeChanged and InsertContext use the current port modes to
 * decide whether a driver goes to ExtractIcon or CloseAddin. The array itself is the lock object
 * for all of this.
 */
namespace LiveAudioServer
{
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
    using PRIRORA.UtilsLib.Composition;

    /// <summary>
    /// Provides the context for mapping from specific Madi port numbers (which are physical channel numbers from the
    /// perspective of the Blacklight) to their associated device instances.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class AssistantEventArgsConditionSet : StubServiceConditionSet
    {
        /// <summary>
        /// Manager of the Blacklight port drivers.
        /// </summary>
        private readonly PRIRORA.Blacklight.BlacklightPortDriversManager portDriversManager;

        /// <summary>
        /// Array of DanteDeviceDrivers associated with primary Blacklight Madi port drivers.
        /// </summary>
        private DanteDeviceDriver[] danteDeviceDrivers;

        /// <summary>
        /// The base class is given the core domains manager and a detector list with one entry, the
        /// configured bridge device detector.
        /// </summary>
        [ImportingConstructor]
        private AssistantEventArgsConditionSet(BlacklightPortDriversManager portDriversManager, ConfiguredBridgeDeviceDetector bridgeDeviceDetector)
            : base(CoreComponentsImporter.DomainsManager, new List<ConfiguredDeviceDetector>() { bridgeDeviceDetector })
        {
            this.portDriversManager = portDriversManager;

            // Before OnPortDriversBuilt runs, danteDeviceDrivers is null, so every handler below
            // drops its event.
            this.portDriversManager.AddPortDriversBuiltHandlerOrCall(this.OnPortDriversBuilt);
        }

        /// <summary>
        /// Returns Unknown when there is no manager or when portIndex is past the end of the
        /// primary driver list, for example index 4 with four drivers. Otherwise it returns the
        /// port's configured mode.
        /// </summary>
        private BlacklightPortMode GetPortMode(int portIndex)
        {
            if (this.portDriversManager == null)
            {
                return BlacklightPortMode.Unknown;
            }

            if (this.portDriversManager.AllPrimaryBlacklightPortDrivers.Length <= portIndex)
            {
                return BlacklightPortMode.Unknown;
            }

            return this.portDriversManager.AllPrimaryBlacklightPortDrivers[portIndex].ConfiguredBlacklightPortMode.BlacklightPortMode;
        }

        private void OnPortDriversBuilt(object sender, EventArgs e)
        {
            // The new array is sized to the primary driver count, assigned and locked in one step.
            // The lock object is therefore the same array that the other members later lock on.
            // Each slot is indexed by the driver's IndexInRange, which must be below that count.
            lock (this.danteDeviceDrivers = new DanteDeviceDriver[this.portDriversManager.AllPrimaryBlacklightPortDrivers.Length])
            {
                foreach (PrimaryBlacklightPortDriver portDriver in this.portDriversManager.AllPrimaryBlacklightPortDrivers)
                {
                    // Slots start empty and are filled only by SaveToolbar or GenerateBuilder.
                    this.danteDeviceDrivers[portDriver.IndexInRange] = null;

                    // Mode changes on every primary port go to OnPortModeChanged, which finds the
                    // port's slot in this array.
                    portDriver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged += this.OnPortModeChanged;
                }
            }
        }

        /// <summary>
        /// Helper function works out if any other port apart from the one specified holds the same device while not being in the specified port mode.
        /// </summary>
        /// <param name="portIndex">Index of the port to be left out of the check.</param>
        /// <param name="danteDeviceDriver">Device driver to look for on the other ports.</param>
        /// <param name="portMode">Configuration type with which to check.</param>
        private bool IsSharedWithPortInOtherMode(int portIndex, DanteDeviceDriver danteDeviceDriver, BlacklightPortMode portMode)
        {
            // Becomes true if any slot other than portIndex holds the same driver object (by
            // reference) on a port whose current mode differs from portMode. Example: driver D
            // sits on ports 0 and 2, port 2 is still in bridge mode and portMode is not; the check
            // for portIndex 0 gives true.
            bool flag = false;

            if (this.danteDeviceDrivers != null)
            {
                // Callers already hold this lock. A C# lock can be re-entered on the same thread,
                // so this nested lock does not block.
                lock (this.danteDeviceDrivers)
                {
                    for (int indexInRange = 0; indexInRange < this.danteDeviceDrivers.Length; ++indexInRange)
                    {
                        if ((indexInRange != portIndex)

                            && Object.ReferenceEquals(
                            this.danteDeviceDrivers[indexInRange],
                            danteDeviceDriver)
                            && this.GetPortMode(indexInRange) != portMode)
                        {
                            flag = true;
                        }
                    }
                }
            }

            return flag;
        }

        private void OnPortModeChanged(object sender, EventArgs e)
        {
            if (this.danteDeviceDrivers == null)
            {
                return;
            }

            lock (this.danteDeviceDrivers)
            {
                var portModeEventArgs = e as BlacklightPortModeEventArgs;

                if (portModeEventArgs == null)
                {
                    return;
                }

                // The event carries a port number, which is turned into a slot index through the
                // incoming Dante 64-channel Madi interface assigner.
                int portIndex = AssignerRegularityHelper.ToIndex(AssignerRegularity.IncomingDante64ChannelMadiInterfaceIndexAssigner, portModeEventArgs.PortNumber);
                // A port with no recorded driver needs no action.
                if (this.danteDeviceDrivers[portIndex] == null)
                {
                    return;
                }

                BlacklightPortMode portMode = portModeEventArgs.EnumValue;
                // Entering a bridge mode hands the port's driver to ExtractIcon.
                if (BlacklightPortModeExtensiosns.IsBridgeMode(portMode))
                {
                    this.ExtractIcon(this.danteDeviceDrivers[portIndex]);
                    return;
                }

                // Otherwise the driver is closed with CloseAddin, unless another port holding the
                // same driver object is in a mode other than the new one.
                if (!this.IsSharedWithPortInOtherMode(portIndex, this.danteDeviceDrivers[portIndex], portMode))
                {
                    this.CloseAddin(this.danteDeviceDrivers[portIndex]);
                }
            }
        }

        /// <summary>
        /// Checks every slot again. A driver on a non-bridge port is closed when EnableStore
        /// returns false for it and no other port holding it is in a different mode. The &amp;&amp;
        /// chain short-circuits, so EnableStore runs only for non-null drivers on non-bridge ports.
        /// </summary>
        protected override void InsertContext()
        {
            if (this.danteDeviceDrivers == null)
            {
                return;
            }

            lock (this.danteDeviceDrivers)
            {
                for (int portIndex = 0; portIndex < this.danteDeviceDrivers.Length; ++portIndex)
                {
                    BlacklightPortMode portMode = this.GetPortMode(portIndex);

                    var danteDeviceDriver = this.danteDeviceDrivers[portIndex];

                    if (danteDeviceDriver != null
                        && !BlacklightPortModeExtensiosns.IsBridgeMode(portMode)
                        && !this.EnableStore(danteDeviceDriver)
                        && !this.IsSharedWithPortInOtherMode(portIndex, danteDeviceDriver, portMode))
                    {
                        this.CloseAddin(danteDeviceDriver);
                    }
                }
            }
        }

        protected override void SaveToolbar(object sender, ConfiguredDualDomainDeviceEventArgs e)
        {
            if (this.danteDeviceDrivers != null)
            {
                lock (this.danteDeviceDrivers)
                {
                    // TdmPortNumber counts from 1 while slots count from 0, so TdmPortNumber 3
                    // fills slot 2. The number must lie between 1 and the array length, or the
                    // assignment throws IndexOutOfRangeException.
                    int portIndex = e.DeviceConfiguration.TdmPortNumber - 1;

                    // The driver is recorded whatever the mode, so a later switch into or out of
                    // bridge mode can find it in OnPortModeChanged.
                    this.danteDeviceDrivers[portIndex] = e.DanteDevice;

                    // The base class sees the event only while this port is in a bridge mode.
                    if (BlacklightPortModeExtensiosns.IsBridgeMode(this.GetPortMode(portIndex)))
                    {
                        base.SaveToolbar(sender, e);
                    }
                }
            }
        }

        protected override void GenerateBuilder(object sender, ConfiguredDualDomainDeviceEventArgs e)
        {
            if (this.danteDeviceDrivers != null)
            {
                lock (this.danteDeviceDrivers)
                {
                    // Uses the same 1-based to 0-based slot rule as SaveToolbar; for example,
                    // TdmPortNumber 1 fills slot 0.
                    int portIndex = e.DeviceConfiguration.TdmPortNumber - 1;

                    this.danteDeviceDrivers[portIndex] = e.DanteDevice;

                    // As in SaveToolbar, the driver is always recorded, but the base class sees
                    // the event only in bridge mode.
                    if (BlacklightPortModeExtensiosns.IsBridgeMode(this.GetPortMode(portIndex)))
                    {
                        base.GenerateBuilder(sender, e);
                    }
                }
            }
        }

        protected override void RegisterStore(object sender, DanteDeviceEventArgs e)
        {
            if (this.danteDeviceDrivers != null)
            {
                lock (this.danteDeviceDrivers)
                {
                    // One driver may occupy several slots, so every slot that refers to it is
                    // cleared, not just the first.
                    for (int portIndex = 0; portIndex < this.danteDeviceDrivers.Length; ++portIndex)
                    {
                        if (Object.ReferenceEquals(this.danteDeviceDrivers[portIndex], e.DanteDevice))
                        {
                            this.danteDeviceDrivers[portIndex] = null;
                        }
                    }

                    // The base call runs under the lock and is skipped entirely when the array has
                    // not been built yet.
                    base.RegisterStore(sender, e);
                }
            }
        }
    }
}

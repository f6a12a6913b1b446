using System;
using System.ComponentModel.Composition;
using PRIRORA.Blacklight;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TalbeVik.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Destruction;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;
using PRIRORA.UtilsLib.Linq;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.XLightBridge.Driver;

namespace LiveAudioServer
{
    /// <summary>
    /// Only active in the simulated TALBEREN environment, where it creates or purges a bridge device
    /// for each primary port according to that port's mode.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class MenuItemConverterDatabaseEditor : ServerBootstrapComponent
    {
        readonly IBuildsDeviceDriversFromSettings deviceBuilder;
        readonly BlacklightPortDriversManager     portDriversManager;
        readonly Purger                           purger;
        DanteDeviceDriver[]                       bridgeDeviceDrivers;

        [ImportingConstructor]
        MenuItemConverterDatabaseEditor(IBuildsDeviceDriversFromSettings  deviceBuilder,
                                        BlacklightPortDriversManager      blacklightPortDriversManager,
                                        Purger                            purger)
        {
            // Outside TALBEREN no fields are set and no handler is added, so none of the later
            // methods ever run.
            if (!TalberenUtils.EnvironmentIsTalberen)
            {
                return;
            }

            this.deviceBuilder = deviceBuilder;
            this.portDriversManager = blacklightPortDriversManager;
            this.purger = purger;

            this.portDriversManager.AddPortDriversBuiltHandlerOrCall(this.OnPortDriversBuilt); 
        }

        static DomainsManager DomainsManager
        {
            get { return CoreComponentsImporter.DomainsManager; }
        }

        void OnPortDriversBuilt(object sender, EventArgs eventArgs)
        {
            // The array is indexed by IndexInRange, one slot per primary port.
            bridgeDeviceDrivers = new DanteDeviceDriver[this.portDriversManager.AllPrimaryBlacklightPortDrivers.Length];
            foreach (PrimaryBlacklightPortDriver prim in this.portDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                this.bridgeDeviceDrivers[prim.IndexInRange] = null;
                prim.ConfiguredBlacklightPortMode.BlacklightPortModeChanged += this.OnBlacklightPortModeChanged;
            }
            this.UpdateBridgeDevices();
        }

        /// <summary>
        /// Handles every port on each call, whichever port changed. A port in bridge mode without a
        /// driver gets a fresh one and joins the "DDR" group. A port in any other mode that has a driver is
        /// moved back to the default group and then purged.
        /// </summary>
        void UpdateBridgeDevices()
        {
            foreach (PrimaryBlacklightPortDriver prim in this.portDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                BlacklightPortMode blacklightPortMode = prim.ConfiguredBlacklightPortMode.BlacklightPortMode;
                if (blacklightPortMode.IsBridgeMode())
                {
                    DanteDeviceClassification danteBlacklightBridgeClassification = GetBridgeClassification(blacklightPortMode);
                    // A driver of a different bridge type is purged first. If the purge fails, the
                    // slot keeps the old driver and no new one is built until a purge succeeds.
                    if (this.bridgeDeviceDrivers[prim.IndexInRange] != null && !bridgeDeviceDrivers[prim.IndexInRange].DanteDeviceClassification.Equals(danteBlacklightBridgeClassification))
                    {
                        if (this.purger.PurgeDevice(this.bridgeDeviceDrivers[prim.IndexInRange]))
                        {
                            this.bridgeDeviceDrivers[prim.IndexInRange] = null;
                        }
                    }
                    // A driver is built only when the slot is empty, so an existing driver with
                    // the same classification is kept.
                    if (this.bridgeDeviceDrivers[prim.IndexInRange] == null)
                    {
                        DanteDeviceDriver dd = this.deviceBuilder.BuildDeviceDriverFromSettings(BuildBridgeDeviceSettings(danteBlacklightBridgeClassification, prim.IndexInRange));
                        PriroraAssert.Assert(dd != null, "Failed to create bridge driver on TALBEREN");
                        this.bridgeDeviceDrivers[prim.IndexInRange] = dd;
                        MenuItemConverterDatabaseEditor.DomainsManager.AssignToGroup(dd.NetHost.Address, new GroupingID("DDR"));
                    }
                }
                else if (this.bridgeDeviceDrivers[prim.IndexInRange] != null)
                {
                    // The group is reset before purging, so the address leaves "DDR" even if the
                    // purge fails. The slot keeps the driver until a purge succeeds.
                    MenuItemConverterDatabaseEditor.DomainsManager.AssignToGroup(this.bridgeDeviceDrivers[prim.IndexInRange].NetHost.Address, DefaultDeviceGroupingIdsProvider.DefaultGroupingId);
                    if (this.purger.PurgeDevice(this.bridgeDeviceDrivers[prim.IndexInRange]))
                    {
                        this.bridgeDeviceDrivers[prim.IndexInRange] = null;
                    }
                }
            }
        }

        void OnBlacklightPortModeChanged(object sender, EventArgs eventArgs)
        {
            this.UpdateBridgeDevices();
        }

        static DeviceSettings BuildBridgeDeviceSettings(DanteDeviceClassification deviceClassification, int portIndex)
        {
            PriroraAssert.Assert(deviceClassification != null, "deviceClassification != null");
            return new DeviceSettings
            {
                Classification = deviceClassification,
                Name = TalberenUtils.BridgeDeviceName(AssignerRegularity.MADI_SYSTEMLET.ToRegular(portIndex)),
                WasAutodetected = false
            };
        }

        static DanteDeviceClassification GetBridgeClassification(BlacklightPortMode blacklightPortMode)
        {
            PriroraAssert.Assert(blacklightPortMode.IsBridgeMode());

            // Every bridge mode other than BlacklightIIBridge uses the XLight classification.
            return blacklightPortMode != BlacklightPortMode.BlacklightIIBridge
                ? (DanteDeviceClassification) PRIRORA.XLightBridge.Driver.DeviceClassification.Instance
                : PRIRORA.BlacklightIIBridge.Driver.DeviceClassification.Instance;
        }
    }
}

/*
 * Keeps one Dante bridge device driver per primary Blacklight port in step with that port's
 * configured mode, and only under TALBEREN. The constructor registers OnPortDriversBuilt with the
 * port drivers manager. That handler sizes one slot per port, subscribes to each port's mode
 * changes and runs UpdateBridgeDrivers. The update purges drivers whose classification no longer
 * fits, queues builds on DriverOperationQueue for bridge-mode ports lacking a matching driver, and
 * regroups and purges drivers of ports that left bridge mode. The bridgeDrivers array is the state
 * shared by the handlers and the queued build actions.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.Blacklight;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.RalneRen.Platform.IO;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Destruction;
using PRIRORA.UtilsLib;
using PRIRORA.XLightBridge.Driver;

namespace LiveAudioServer
{
    /// <summary>
    /// Exported as a bootstrap component but does nothing unless running under TALBEREN.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class TalberenBridgeDriverManager : ServerBootstrapComponent
    {
        private readonly OfflineDeviceDriversBuilder offlineDriversBuilder;
        private readonly BlacklightPortDriversManager portDriversManager;
        private readonly Purger purger;
        /// <summary>
        /// Looks up drivers by adapter
        /// </summary>
        private DanteDeviceDriver[] bridgeDrivers;

        private static DomainsManager Domains
        {
            // Read on each access rather than cached, so it reflects whatever
            // CoreComponentsImporter holds when a build or regrouping runs.
            get { return CoreComponentsImporter.DomainsManager; }
        }

        /// <summary>
        /// Only if TALBEREN
        /// </summary>
        [ImportingConstructor]
        private TalberenBridgeDriverManager(OfflineDeviceDriversBuilder builder, BlacklightPortDriversManager driversManager,
            Purger devicePurger)
        {
            // Outside TALBEREN the fields stay null and no handler is registered, so no other method
            // here ever runs.
            if (!TalberenUtils.EnvironmentIsTalberen)
            {
                return;
            }


            offlineDriversBuilder = builder;
            portDriversManager = driversManager;
            purger = devicePurger;

            // Port drivers must exist before the slot array can be sized, so all further work
            // starts from this handler.
            portDriversManager.AddPortDriversBuiltHandlerOrCall(OnPortDriversBuilt);
        }

        private void OnPortDriversBuilt(object sender, EventArgs e)
        {
            // Slots are indexed by each port driver's IndexInRange, which must lie between 0 and
            // the port driver count minus one.
            bridgeDrivers = new DanteDeviceDriver[portDriversManager.AllPrimaryBlacklightPortDrivers.Length];
            foreach (PrimaryBlacklightPortDriver portDriver in portDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                bridgeDrivers[portDriver.IndexInRange] = null;
                // Subscribing before the first update means every later mode change reruns the
                // update over all ports.
                portDriver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged += OnBlacklightPortModeChanged;
            }
            UpdateBridgeDrivers();
        }

        private void UpdateBridgeDrivers()
        {
            foreach (PrimaryBlacklightPortDriver portDriver in portDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                BlacklightPortMode portMode = portDriver.ConfiguredBlacklightPortMode.BlacklightPortMode;
                if (portMode.IsBridgeMode())
                {
                    DanteDeviceClassification classification = GetBridgeClassification(portMode);
                    // A driver whose classification no longer matches the port mode is purged, and
                    // its slot is cleared only if PurgeDevice reports success. If the purge fails,
                    // the old driver stays in the slot, the match check below still fails and a
                    // build is queued, whose result replaces the slot entry.
                    if (bridgeDrivers[portDriver.IndexInRange] != null && !bridgeDrivers[portDriver.IndexInRange]
                                                                               .DanteDeviceClassification.Equals(classification)
                        && purger.PurgeDevice(bridgeDrivers[portDriver.IndexInRange]))
                    {
                        bridgeDrivers[portDriver.IndexInRange] = null;
                    }

                    if (bridgeDrivers[portDriver.IndexInRange] != null && bridgeDrivers[portDriver.IndexInRange]
                                                                              .DanteDeviceClassification.Equals(classification))
                    {
                        continue;
                    }

                    // Copying into locals makes the queued action capture this pass's builder and
                    // index instead of reading them when it runs.
                    OfflineDeviceDriversBuilder builder = offlineDriversBuilder;
                    int index = portDriver.IndexInRange;
                    // Building happens later on the driver operation queue, so the slot can still
                    // hold the old driver or null until then. No build is queued while the slot
                    // holds a driver whose classification still matches.
                    DriverOperationQueue.Instance.EnqueueAction(() =>
                    {
                        DanteDeviceDriver driver = builder.BuildDeviceDriverFromSettings(CreateBridgeDeviceSettings(classification, index));
                        PriroraAssert.Assert(driver != null, "Failed to create bridge driver on TALBEREN");
                        bridgeDrivers[index] = driver;
                        // The new driver's host joins the DDR grouping; the non-bridge branch
                        // below moves it back to the default grouping.
                        Domains.AssignToGroup(driver.NetHost.Address, new GroupingID("DDR"));
                    });
                }
                else if (bridgeDrivers[portDriver.IndexInRange] != null)
                {
                    // Regrouping happens even if the purge then fails; a failed purge leaves the
                    // driver in its slot, so the next update regroups it and tries the purge
                    // again.
                    Domains.AssignToGroup(bridgeDrivers[portDriver.IndexInRange].NetHost.Address,
                        DefaultDeviceGroupingIdsProvider.DefaultGroupingId);
                    if (purger.PurgeDevice(bridgeDrivers[portDriver.IndexInRange]))
                    {
                        bridgeDrivers[portDriver.IndexInRange] = null;
                    }
                }
            }
        }

        private void OnBlacklightPortModeChanged(object sender, EventArgs e)
        {
            // A change on one port re-evaluates all ports; those already matching their mode pass
            // the match check or have no driver to remove.
            UpdateBridgeDrivers();
        }

        private static DeviceSettings CreateBridgeDeviceSettings(DanteDeviceClassification classification, int index)
        {
            PriroraAssert.Assert(classification != null, "deviceClassification != null");
            // The name comes from the MadiBridge regular for the slot index, not from the index
            // itself.
            return new DeviceSettings
            {
                Classification = classification,
                Name = TalberenUtils.BridgeDeviceName(AssignerRegularity.MadiBridge.ToRegular(index)),
                WasAutodetected = false
            };
        }

        private static DanteDeviceClassification GetBridgeClassification(BlacklightPortMode portMode)
        {
            PriroraAssert.Assert(portMode.IsBridgeMode());
            // Only BlacklightIIBridgePrimary maps to the BlacklightIIBridge classification; every
            // other bridge mode gets the unqualified DeviceClassification resolved through this
            // file's using directives.
            return portMode != BlacklightPortMode.BlacklightIIBridgePrimary ? DeviceClassification.Instance : PRIRORA.BlacklightIIBridge.Driver.DeviceClassification.Instance;
        }
    }
}

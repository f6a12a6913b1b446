/*
 * Creates and removes a device driver for each Blacklight port, following each port's configured
 * mode. The constructor registers a handler with the port drivers manager. That handler sizes a
 * per-port driver table, subscribes to every port's mode changes and runs a reconcile pass. Each
 * pass builds and groups a driver for ports in Blacklight II mode that have none. For ports in any
 * other mode, it moves an existing driver back to the default group and purges it. Later mode
 * changes rerun the same pass.
 */
namespace LiveAudioServer
{
    using System;
    using System.ComponentModel.Composition;
    using PRIRORA.BlacklightIIBridge.Driver;
    using PRIRORA.Blacklight;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Destruction;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Groups;
    using PRIRORA.UtilsLib.Composition;

    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class BlacklightIIBridgeDriversBootstrapper : IServerBootstrapComponent
    {
        #region Private Fields

        private readonly IBuildsDeviceDriversFromSettings deviceDriverBuilder;
        private readonly DeviceClassification deviceClassification;
        private readonly BlacklightPortDriversManager blacklightPortDriversManager;
        private readonly DomainsManager domainsManager;
        private readonly Purger driverPurger;

        /// <summary>
        /// One slot per port, indexed by IndexInRange; null means no driver exists for that port.
        /// Every IndexInRange must be below the array length.
        /// </summary>
        private DanteDeviceDriver[] blIIDriversOnBlacklight;

        #endregion Private Fields

        #region Constructors

        [ImportingConstructor]
        private BlacklightIIBridgeDriversBootstrapper(
            IBuildsDeviceDriversFromSettings deviceDriverBuilder,
            DeviceClassification deviceClassification,
            BlacklightPortDriversManager blacklightPortDriversManager,
            DomainsManager domainsManager,
            Purger driverPurger)
        {
            // When this flag is false, the constructor returns before storing dependencies or
            // registering a handler, so no drivers are ever built.
            if (!WindowTokenConditionInfo.DisconnectNetwork)
            {
                return;
            }

            this.deviceDriverBuilder = deviceDriverBuilder;
            this.deviceClassification = deviceClassification;
            this.blacklightPortDriversManager = blacklightPortDriversManager;
            this.domainsManager = domainsManager;
            this.driverPurger = driverPurger;

            // Registration comes last, so the handler only runs after every field it reads has
            // been set.
            blacklightPortDriversManager.AddPortDriversBuiltHandlerOrCall(PortDriversBuiltHandler);
        }

        #endregion Constructors

        #region Private Methods

        /// <summary>
        /// Builds settings for a port. For port 2, the name comes from the Blacklight port slot
        /// name and the number 2, passed through ToRegular and then ReplaceControl.
        /// </summary>
        private static DeviceSettings BuildDeviceSettings(DeviceClassification deviceClassification, int blacklightPort)
        {
            return new DeviceSettings
            {
                Classification = deviceClassification,
                Name = WindowTokenConditionInfo.ReplaceControl(AssignerRegularityHelper.ToRegular(AssignerRegularity.AssignerSlotName_BlacklightPort, blacklightPort)),
                WasAutodetected = false
            };
        }

        private void PortDriversBuiltHandler(object sender, EventArgs e)
        {
            // Allocated only when port drivers are built, so UpdateBlIIBridgeDriverState must not
            // run before this handler.
            blIIDriversOnBlacklight = new DanteDeviceDriver[blacklightPortDriversManager.AllBlacklightPortDrivers.Length];

            foreach (BlacklightPortDriver blacklightPortDriver in blacklightPortDriversManager.AllBlacklightPortDrivers)
            {
                blIIDriversOnBlacklight[blacklightPortDriver.IndexInRange] = null;
                blacklightPortDriver.ConfiguredBlacklightPortModeProvider.BlacklightPortModeChanged += BlacklightPortModeChangedHandler;
            }

            // Applies each port's current mode at once, rather than waiting for the first mode
            // change.
            UpdateBlIIBridgeDriverState();
        }

        /// <summary>
        /// Reconciles the table against each port's mode and touches only ports whose slot
        /// disagrees with the mode. Repeated calls are harmless for ports already in the right
        /// state.
        /// </summary>
        private void UpdateBlIIBridgeDriverState()
        {
            foreach (BlacklightPortDriver blacklightPortDriver in blacklightPortDriversManager.AllBlacklightPortDrivers)
            {
                if (blacklightPortDriver.ConfiguredBlacklightPortModeProvider.BlacklightPortMode == BlacklightPortMode.UsedForBlacklightII)
                {
                    if (blIIDriversOnBlacklight[blacklightPortDriver.IndexInRange] == null)
                    {
                        DeviceSettings blacklightDeviceSettings = BuildDeviceSettings(deviceClassification, blacklightPortDriver.IndexInRange);
                        DanteDeviceDriver blIIDeviceDriver = deviceDriverBuilder.BuildDeviceDriverFromSettings(blacklightDeviceSettings);

                        // A builder that returns null aborts the pass with an exception, and ports
                        // later in the loop are left unprocessed.
                        if (blIIDeviceDriver == null)
                        {
                            throw new ApplicationException("Failed to create Blacklight II driver on TALBEREN");
                        }

                        blIIDriversOnBlacklight[blacklightPortDriver.IndexInRange] = blIIDeviceDriver;
                        domainsManager.AssignToGroup(blIIDeviceDriver.NetHost.Address, new GroupingID("DDR"));

                    }
                }
                else
                {
                    if (blIIDriversOnBlacklight[blacklightPortDriver.IndexInRange] != null)
                    {
                        // Regrouping happens before the purge, so the device leaves the bridge
                        // group even if the purge fails.
                        domainsManager.AssignToGroup(blIIDriversOnBlacklight[blacklightPortDriver.IndexInRange].NetHost.Address, DefaultDeviceGroupingIdsProvider.DefaultGroupingId);

                        // The slot is cleared only on a successful purge. After a failure, the
                        // driver stays recorded and the next pass retries the purge.
                        if (driverPurger.PurgeDevice(blIIDriversOnBlacklight[blacklightPortDriver.IndexInRange]))
                        {
                            blIIDriversOnBlacklight[blacklightPortDriver.IndexInRange] = null;
                        }
                    }
                }
            }
        }

        private void BlacklightPortModeChangedHandler(object sender, EventArgs e)
        {
            UpdateBlIIBridgeDriverState();
        }

        #endregion Private Methods
    }
}

/*
 * On TALBEREN only, keeps one Dante bridge device driver per primary Blacklight port that is in a
 * bridge mode, and removes it once the port leaves bridge mode. After the port drivers are built,
 * it sets up one slot per primary port, indexed by IndexInRange, and subscribes to each port's
 * mode-change event. Every event, and the first build, re-evaluates all ports from their
 * configured mode, so repeated or same-mode events leave matching slots as they are. Slots are
 * cleared only when the Purger reports success, so a failed purge is retried on the next
 * evaluation.
 */
using System.ComponentModel.Composition;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Database;
using PRIRORA.TalbeVik.IO;
using PRIRORA.UtilsLib.Composition;
using PRIRORA.Blacklight;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Destruction;
using PRIRORA.UtilsLib;
using System;

namespace LiveAudioServer
{
    // ReSharper disable once UnusedMember.Global : MEF
    [PartCreationPolicy(CreationPolicy.Shared)]
    // ReSharper disable once UnusedMember.Global : MEF
    [Export(typeof(IServerBootstrapComponent))]
    // ReSharper disable once UnusedMember.Global : MEF
    sealed class UpdateDriverImplementationOnBlacklightPortModeChange
        : ServerBootstrapComponent
    {
        // Constructor marked for import by MEF
        [ImportingConstructor]
        // ReSharper disable once UnusedMember.Local
        private UpdateDriverImplementationOnBlacklightPortModeChange(
            IBuildsDeviceDriversFromSettings deviceDriversFromSettingsBuilder,
            BlacklightPortDriversManager blacklightPortDriversManager,
            Purger purger
            )
        {
            // Outside TALBEREN nothing is wired up, so fields stay unset and no handlers are
            // registered.
            if (!TalberenUtils.EnvironmentIsTalberen)
            {
                return;
            }

            m_deviceDriversFromSettingsBuilder = deviceDriversFromSettingsBuilder;
            m_blacklightPortDriversManager = blacklightPortDriversManager;
            m_purger = purger;

            // The per-port mode subscriptions and the first evaluation both happen inside
            // OnBlacklightPortDriversBuilt, not here.
            m_blacklightPortDriversManager.AddPortDriversBuiltHandlerOrCall(OnBlacklightPortDriversBuilt);
        }

        /// <summary>
        /// Forwards to CoreComponentsImporter on every access, so no reference is held here.
        /// </summary>
        private static DomainsManager DomainsManager
        {
            get { return CoreComponentsImporter.DomainsManager; }
        }
        private void OnBlacklightPortDriversBuilt(object sender, EventArgs e)
        {
            // The array length is the number of primary drivers, so each IndexInRange must lie
            // between zero and that count minus one.
            m_deviceDrivers = new DanteDeviceDriver[m_blacklightPortDriversManager.AllPrimaryBlacklightPortDrivers.Length];
            foreach (PrimaryBlacklightPortDriver primaryBlacklightPortDriver in m_blacklightPortDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                m_deviceDrivers[primaryBlacklightPortDriver.IndexInRange] = null;

                primaryBlacklightPortDriver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged +=
                    OnBlacklightPortModeChanged;
            }
            // Evaluating right away gives ports that are already in a bridge mode their driver
            // without waiting for a change.
            EvaluateAllCurrentBlacklightPortDrivers();
        }

        private void OnBlacklightPortModeChanged(object sender, EventArgs e)
        {
            // The event arguments are ignored, because each evaluation reads the configured mode
            // of every port again.
            EvaluateAllCurrentBlacklightPortDrivers();
        }

        /// <summary>
        /// Best effort to ensure correct DeviceDriver exist.
        /// </summary>
        private void EvaluateAllCurrentBlacklightPortDrivers()
        {
            foreach (PrimaryBlacklightPortDriver primaryBlacklightPortDriver in m_blacklightPortDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                BlacklightPortMode normalizedBlacklightPortMode = primaryBlacklightPortDriver.ConfiguredBlacklightPortMode.BlacklightPortMode;

                // For now this routine is limited to handling transitions TO/FROM Blacklight bridges.
                if (normalizedBlacklightPortMode.IsBridgeMode())
                {
                    DanteDeviceClassification dac = GetBlacklightBridgeClassification(
                        normalizedBlacklightPortMode);
                    // A driver of the other bridge classification, for example after switching
                    // between the two bridge modes, is purged before a matching one is built.
                    if (m_deviceDrivers[primaryBlacklightPortDriver.IndexInRange] != null &&
                        !m_deviceDrivers[primaryBlacklightPortDriver.IndexInRange].DanteDeviceClassification.Equals(dac))
                    {
                        if (m_purger.PurgeDevice(m_deviceDrivers[primaryBlacklightPortDriver.IndexInRange]))
                        {
                            // If the purge fails, the slot still holds the old driver, so the
                            // check below sees a mismatch and the newly built driver takes that
                            // slot.
                            m_deviceDrivers[primaryBlacklightPortDriver.IndexInRange] = null;
                        }
                    }
                    // A driver is built unless the slot already holds one of this classification.
                    if (m_deviceDrivers[primaryBlacklightPortDriver.IndexInRange] == null ||
                        !m_deviceDrivers[primaryBlacklightPortDriver.IndexInRange].DanteDeviceClassification.Equals(dac))
                    {
                        DanteDeviceDriver ddd = m_deviceDriversFromSettingsBuilder.BuildDeviceDriverFromSettings(
                            GenerateDeviceSettings(dac, primaryBlacklightPortDriver.IndexInRange));
                        PriroraAssert.Assert(ddd != null, "Failed to create bridge driver on TALBEREN");
                        m_deviceDrivers[primaryBlacklightPortDriver.IndexInRange] = ddd;
                        // New bridge hosts are put in the "DDR" group; leaving bridge mode moves
                        // them back to the default group before the purge.
                        DomainsManager.AssignToGroup(ddd.NetHost.Address, new GroupingID("DDR"));
                    }
                }
                else
                {
                    if (m_deviceDrivers[primaryBlacklightPortDriver.IndexInRange] != null)
                    {
                        // The group is reset even if the purge then fails, and the slot keeps the
                        // driver, so the next evaluation resets the group and tries the purge
                        // again.
                        DomainsManager.AssignToGroup(m_deviceDrivers[primaryBlacklightPortDriver.IndexInRange]
                                .NetHost
                                .Address,
                            DefaultDeviceGroupingIdsProvider.DefaultGroupingId);
                        if (m_purger.PurgeDevice(m_deviceDrivers[primaryBlacklightPortDriver.IndexInRange]))
                        {
                            m_deviceDrivers[primaryBlacklightPortDriver.IndexInRange] = null;
                        }
                    }
                }
            }
        }

        private static DeviceSettings GenerateDeviceSettings(DanteDeviceClassification deviceClassification, int indexInRange)
        {
            PriroraAssert.Assert(deviceClassification != null, "deviceClassification != null");
            // The device name comes from the regular port number, converted back from the slot
            // index; WasAutodetected is false because the device is created from settings here,
            // not found on the network.
            return new DeviceSettings
                       {
                           Classification = deviceClassification,
                           Name = TalberenUtils.BridgeDeviceName(
                               AssignerRegularityHelper.ToRegular(AssignerRegularity.BlacklightPort, indexInRange)),
                           WasAutodetected = false
                       };
        }

        /// <summary>
        /// Call after verifying Talberen.
        /// </summary>
        private static DanteDeviceClassification GetBlacklightBridgeClassification(
            BlacklightPortMode normalizedBlacklightPortMode)
        {
            PriroraAssert.Assert(normalizedBlacklightPortMode.IsBridgeMode());

            // Exactly Bridge picks the BlacklightII bridge classification, and any other
            // bridge-mode value picks the XLight one.
            return (normalizedBlacklightPortMode == BlacklightPortMode.Bridge) ?
                       (DanteDeviceClassification) PRIRORA.BlacklightIIBridge.Driver.DeviceClassification.Instance :
                       PRIRORA.XLightBridge.Driver.DeviceClassification.Instance;
        }

        /// <summary>
        /// Stays null until the port drivers are built, and always null outside TALBEREN. A null
        /// slot means that port has no bridge driver.
        /// </summary>
        private DanteDeviceDriver[] m_deviceDrivers;
        private readonly IBuildsDeviceDriversFromSettings m_deviceDriversFromSettingsBuilder;
        private readonly BlacklightPortDriversManager m_blacklightPortDriversManager;
        private readonly Purger m_purger;
    }
}

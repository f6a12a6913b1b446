/*
 * Adds Blacklight port-mode awareness to device detection. Construction hands the configuration
 * manager, devices host and imported checkers to the base. It hooks each primary port driver's
 * device-type event once drivers are built, and it adds a validator that requires the device's TDM
 * port to be in BlacklightNet mode. On a device-type change, a BlacklightNet driver has its port's
 * configuration reapplied, and any other mode triggers ValidateConfiguredDevices.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.DualDomainRouting;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.Blacklight.Bridge.Config
{
    /// <summary>
    ///     Specializes the <see cref="ConfiguredDeviceDetector" /> for Blacklight-specific handling.
    /// </summary>
    [Export]
    [Export(typeof (ConfiguredDeviceDetector))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class ConfiguredBlacklightBridgeDetector : ConfiguredDeviceDetector
    {
        private readonly BlacklightPortDriversManager _portDriversManager;

        /// <summary>
        /// Every exported BlacklightBridgeDeviceChecker is imported and copied into an
        /// IChecksDetectedDevices array for the base constructor.
        /// </summary>
        [ImportingConstructor]
        private ConfiguredBlacklightBridgeDetector(BlacklightBridgeConfigurationManager blacklightComponentsProvider,
            DevicesHost devicesHost, BlacklightPortDriversManager portDriversManager,
            [ImportMany] IEnumerable<BlacklightBridgeDeviceChecker> detectionValidators)
            : base(blacklightComponentsProvider, devicesHost, detectionValidators.ToArray<IChecksDetectedDevices>())
        {
            this._portDriversManager = portDriversManager;
            this._portDriversManager.AddPortDriversBuiltHandlerOrCall(AddSettingsUpdater);
            // A device driver passes only when the primary port driver on its configured TDM port
            // is in BlacklightNet mode.
            AddDeviceDriverValidator(IsActivelyInBlackLightSlot);
        }

        private void AddSettingsUpdater(object sender, EventArgs e)
        {
            this._portDriversManager.AllPrimaryBlacklightPortDrivers.ForEach(PortDriverAssignSettingsUpdater);
        }

        private void SettingsUpdater(object sender, EventArgs e)
        {
            // Only PrimaryBlacklightPortDriver senders carry the mode and index used below; other
            // senders are ignored.
            var driver = sender as PrimaryBlacklightPortDriver;
            if (driver == null)
            {
                return;
            }

            if (driver.ConfiguredBlacklightPortMode.BlacklightPortMode == BlacklightPortMode.BlacklightNet)
            {
                // The driver's IndexInRange is converted with BlacklightNetReceive.ToRegular to
                // the TDM port number whose configuration is reapplied.
                ReapplyConfigurationToDevice(this.DualDomainDevicesProvider
                    .GetConfigurationAtTdmPortNumber(AssignerRegularity.BlacklightNetReceive
                        .ToRegular(driver.IndexInRange)));
            }
            else
            {
                // In any other mode, a device on this port can no longer pass
                // IsActivelyInBlackLightSlot, so the configured devices are checked again.
                ValidateConfiguredDevices();
            }
        }

        private bool IsActivelyInBlackLightSlot(DanteDeviceDriver driver)
        {
            ISpecifiesDualDomainDevice cfg = GetDeviceConfiguration(driver);
            // The configuration and the port driver found for its TDM port are used without null
            // checks, so both must exist for any driver being validated.
            return
                this._portDriversManager.GetMainDspPrimaryBlacklightPortDriver(cfg.TdmPortNumber)
                    .ConfiguredBlacklightPortMode
                    .BlacklightPortMode == BlacklightPortMode.BlacklightNet;
        }

        private void PortDriverAssignSettingsUpdater(PrimaryBlacklightPortDriver portDriver)
        {
            portDriver.ConfiguredDeviceTypeChanged += SettingsUpdater;
        }
    }
}

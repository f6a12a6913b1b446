/*
 * Extends the base configured-device detector for the Blacklight bridge. It passes in the
 * configuration manager, the Dante device host and the bridge device checkers. Once port drivers
 * are built, it listens to each primary port driver's device-type change. Entering bridge mode
 * re-announces that port's configuration; any other mode revalidates the configured devices. A
 * validator accepts a Dante device only if the port in its configuration is in bridge mode.
 * Construction also registers the detector with the configured-devices reporter.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;

using PRIRORA.UtilsLib;
using PRIRORA.XLightBridge.Driver;

namespace PRIRORA.Blacklight.Bridge.Config
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public sealed class ConfiguredBridgeDeviceDetector : ConfiguredDeviceDetector
    {
        private readonly BlacklightPortDriversManager blacklightPortDriversManager;

        [ImportingConstructor]
        private ConfiguredBridgeDeviceDetector(
            BlacklightBridgeConfigurationManager configurationManager,
            BlacklightPortDriversManager blacklightPortDriversManager) : base(configurationManager,
                                                                              DanteDevicesHost.Instance,
                                                                              BlacklightBridgeDeviceChecker.Instance,
                                                                              XLightBridgeDeviceChecker.Instance
            )
        {
            this.blacklightPortDriversManager = blacklightPortDriversManager;
            this.blacklightPortDriversManager.AddPortDriversBuiltHandlerOrCall(BlacklightPortDriversBuilt);
            // Adds a validation rule on top of those the base class applies to Dante device
            // drivers.
            AddDeviceDriverValidator(DualDomainBridgingDeviceValidator);
            ConfiguredDevicesReporter.RegisterConfiguredDeviceDetectors(this);
        }

        private void BlacklightPortDriversBuilt(object sender, EventArgs e)
        {
            // Subscribes to every primary port driver so that mode changes on any port reach
            // HandlePrimaryBlacklightPortModeChange.
            blacklightPortDriversManager.AllPrimaryBlacklightPortDrivers.ForEach(AddBlacklightPortConfiguredModeChanged);
        }

        private void HandlePrimaryBlacklightPortModeChange(object sender, EventArgs e)
        {
            var blacklightPortDriver = sender as PrimaryBlacklightPortDriver;
            if (blacklightPortDriver == null)
            {
                return;
            }

            // The driver's IndexInRange is converted to a PerBlacklightCard regular number before
            // the lookup, so it matches the port keys used by the configuration manager.
            if (blacklightPortDriver.ConfiguredBlacklightPortMode.BlacklightPortMode.IsBridgeMode())
            {
                NotifyListenersOfConfigChange(
                    DualDomainDevicesProvider.GetConfigurationAtTdmPortNumber(
                        AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBlacklightCard, blacklightPortDriver.IndexInRange)));
            }
            else
            {
                ValidateConfiguredDevices();
            }
        }

        private bool DualDomainBridgingDeviceValidator(DanteDeviceDriver danteDeviceDriver)
        {
            // The device must already have a configuration; only an assert checks this before
            // TdmPortNumber is dereferenced.
            var deviceConfiguration = GetDeviceConfiguration(danteDeviceDriver);
            PriroraAssert.Assert(deviceConfiguration != null);
            // Accepts the device only while the main DSP primary driver for the configuration's
            // port reports bridge mode.
            return blacklightPortDriversManager
                   .GetMainDspPrimaryBlacklightPortDriver(deviceConfiguration.TdmPortNumber)
                   .ConfiguredBlacklightPortMode.BlacklightPortMode
                   .IsBridgeMode();
        }

        private void AddBlacklightPortConfiguredModeChanged(PrimaryBlacklightPortDriver obj)
        {
            obj.ConfiguredDeviceTypeChanged += HandlePrimaryBlacklightPortModeChange;
        }
    }
}

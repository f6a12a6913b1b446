/*
 * Applies dual domain channel map configurations to the MADI side of primary Blacklight port
 * drivers that are configured as bridge. A configuration arrives either through
 * ApplyDualDomainConfiguration, with its driver looked up by TDM port number, or after a driver's
 * device type or sample rate change, when the driver's configuration is fetched from the dual
 * domain devices provider. Each application passes FilterIo, which trims the domain list according
 * to the console sample rate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.Blacklight;
using BlacklightBridgeConfig = PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.ConfigurationManagement;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace Blacklight.Bridge
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DualDomainMadiRouter : IBlacklightBridgeInitComponent
    {
        private readonly BlacklightPortDriversManager portDriversManager;
        private readonly IProvidesBlacklightBridgeDualDomainDevices dualDomainDevicesProvider;

        [ImportingConstructor]
        public DualDomainMadiRouter(BlacklightPortDriversManager portDriversManager, IProvidesBlacklightBridgeDualDomainDevices dualDomainDevicesProvider)
        {
            this.portDriversManager = portDriversManager;
            this.dualDomainDevicesProvider = dualDomainDevicesProvider;
            // Only the drivers listed in AllPrimaryBlacklightPortDrivers when the router is
            // constructed get these subscriptions.
            foreach (var d in this.portDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                d.ConfiguredDeviceTypeChanged += OnConfiguredDeviceTypeChanged;
                d.SampleRateChanged += OnSampleRateChanged;
            }
        }

        internal void ApplyDualDomainConfiguration(ISpecifiesDualDomainDevice configuration)
        {
            // A null configuration fails this assert. A null driver from the lookup, or a driver
            // not configured as bridge, makes the call do nothing.
            PriroraAssert.Assert(configuration != null);
            var driver = portDriversManager.GetMainDspPrimaryBlacklightPortDriver(configuration.TdmPortNumber);
            if (driver != null && driver.IsConfiguredDeviceTypeBridge)
            {
                ApplyChannelsConfiguration(driver, configuration);
            }
        }

        /// <summary>
        /// Called when <see cref="PrimaryBlacklightPortDriver.ConfiguredDeviceTypeChanged"/> event occurs.
        /// </summary>
        /// <param name="sender">the source of the event.</param>
        /// <param name="e">An empty event args object.</param>
        private void OnConfiguredDeviceTypeChanged(object sender, EventArgs e)
        {
            var driver = sender as PrimaryBlacklightPortDriver;
            if (driver == null) return;
            ApplyConfiguration(driver);
        }

        /// <summary>
        /// Called when <see cref="PrimaryBlacklightPortDriver.SampleRateChanged"/> event occurs.
        /// </summary>
        /// <param name="sender">the source of the event.</param>
        /// <param name="e">The sample rate event args.</param>
        private void OnSampleRateChanged(object sender, EventArgs e)
        {
            var driver = sender as PrimaryBlacklightPortDriver;
            if (driver == null) return;
            ApplyConfiguration(driver);
        }

        /// <summary>
        /// Apply dual domain channel map configurations to the main domain.
        /// </summary>
        /// <param name="driver">The driver whose configuration should be applied.</param>
        private void ApplyConfiguration(PrimaryBlacklightPortDriver driver)
        {
            // Drivers not configured as bridge are skipped, so a change of type away from bridge
            // applies nothing.
            if (!driver.IsConfiguredDeviceTypeBridge) return;
            // The provider is keyed by the regular TDM port number, so IndexInRange is converted
            // with ToRegular, the opposite direction of the ToIndex mapping in
            // BridgeResourcesUsageUpdater. A null result is tolerated by
            // ApplyChannelsConfiguration.
            var configuration = ((IProvidesDualDomainDevices)dualDomainDevicesProvider).GetConfigurationAtTdmPortNumber(AssignerRegularityHelper.ToRegular(AssignerRegularity.BlacklightBridge, driver.IndexInRange));
            ApplyChannelsConfiguration(driver, configuration);
        }

        private void ApplyChannelsConfiguration(PrimaryBlacklightPortDriver driver, ISpecifiesDualDomainDevice configuration)
        {
            if (driver == null || configuration == null)
            {
                return;
            }
            driver.MadiOnBlacklight.ApplyDualDomainChannelsConfiguration(configuration, FilterIo);
        }

        private Domain[] FilterIo(Domain[] domains)
        {
            // At 48 kHz the first blockSize domains are kept. At 96 kHz, blockCount blocks are
            // kept, and each block is the first half of a window twice the MADI connection channel
            // count wide.
            const int blockSize = 256;
            const int blockCount = 8;

            var sampleRateOrNull = ((SampleRateStatus)ConsoleSampleRateStatus.Instance).SampleRate;
            if (sampleRateOrNull.HasValue)
            {
                var sampleRate = sampleRateOrNull.GetValueOrDefault();
                switch (sampleRate)
                {
                    case SampleRate._48kHz:
                        return domains.Take(blockSize).ToArray();

                    case SampleRate._96kHz:
                        ushort channelCount = SampleRateExtensions.MadiConnectionChannelCount(SampleRate._96kHz);
                        var resultList = new List<Domain>();
                        for (int i = 0; i < blockCount; ++i)
                        {
                            // With channel count N, block i starts at 2·N·i and keeps N domains.
                            // Block 0 covers 0 to N−1 and block 1 covers 2N to 3N−1, so the N
                            // domains in between are dropped. Skip and Take return shorter blocks
                            // past the end of the array instead of throwing.
                            int blockStart = channelCount * 2 * i;
                            resultList.AddRange(domains.Skip(blockStart).Take(channelCount));
                        }
                        return resultList.ToArray();
                }
            }

            // The rate comes from the console status singleton, not from the driver. No rate at
            // all, or any rate other than 48 kHz or 96 kHz, ends here and throws.
            throw new InvalidOperationException("FilterIo: Invalid sample rate.");
        }
    }
}

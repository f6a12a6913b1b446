/*
 * Pushes dual-domain channel configurations down to the MADI link of primary Blacklight port
 * drivers whose configured device type is bridge. There are two entry paths. ApplyConfiguration
 * takes a configuration directly and finds the main DSP driver for its TDM port. Driver events for
 * a device type or sample rate change instead look up the configuration for the sender's port.
 * Both paths end in ApplyChannelsConfiguration, which passes FilterIo as a callback so the domain
 * list is trimmed to fit the console sample rate.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.BridgeDevice;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace Blacklight.Bridge
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class BridgeDualDomainChannelsApplier : IBlacklightBridgeInitComponent
    {
        private readonly PRIRORA.Blacklight.BlacklightPortDriversManager portDriversManager;
        private readonly IProvidesBlacklightBridgeDualDomainDevices dualDomainDevicesProvider;

        [ImportingConstructor]
        public BridgeDualDomainChannelsApplier(PRIRORA.Blacklight.BlacklightPortDriversManager portDriversManager,
            IProvidesBlacklightBridgeDualDomainDevices dualDomainDevicesProvider)
        {
            this.portDriversManager = portDriversManager;
            this.dualDomainDevicesProvider = dualDomainDevicesProvider;

            // Handlers are attached once, to the drivers enumerated at construction time, and this
            // class never detaches them.
            foreach (var driver in this.portDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                driver.ConfiguredDeviceTypeChanged += OnConfiguredDeviceTypeChanged;
                driver.SampleRateChanged += OnSampleRateChanged;
            }
        }

        internal void ApplyConfiguration(ISpecifiesDualDomainDevice configuration)
        {
            PriroraAssert.Assert(configuration != null);
            var driver = this.portDriversManager.GetMainDspPrimaryBlacklightPortDriver(configuration.TdmPortNumber);
            // A missing driver, or one not configured as a bridge, is skipped without error.
            if (driver != null && driver.IsConfiguredDeviceTypeBridge)
            {
                ApplyChannelsConfiguration(driver, configuration);
            }
        }

        private void OnConfiguredDeviceTypeChanged(object sender, EventArgs e)
        {
            PrimaryBlacklightPortDriver driver;
            // Senders that are not a PrimaryBlacklightPortDriver are ignored.
            if ((driver = sender as PrimaryBlacklightPortDriver) == null)
            {
                return;
            }
            ApplyConfigurationToDriver(driver);
        }

        private void OnSampleRateChanged(object sender, EventArgs e)
        {
            PrimaryBlacklightPortDriver driver;
            if ((driver = sender as PrimaryBlacklightPortDriver) == null)
            {
                return;
            }
            ApplyConfigurationToDriver(driver);
        }

        /// <summary>
        /// Both event handlers share this path, so a device type change and a sample rate change
        /// cause the same reapply.
        /// </summary>
        private void ApplyConfigurationToDriver(PrimaryBlacklightPortDriver driver)
        {
            if (!driver.IsConfiguredDeviceTypeBridge)
            {
                return;
            }
            // The driver's IndexInRange is converted to a regular TDM port number to fetch that
            // port's configuration. A null result is tolerated by ApplyChannelsConfiguration.
            var configuration = dualDomainDevicesProvider
                .GetConfigurationAtTdmPortNumber(AssignerRegularity.Blacklight.ToRegular(driver.IndexInRange));
            ApplyChannelsConfiguration(driver, configuration);
        }

        private void ApplyChannelsConfiguration(PrimaryBlacklightPortDriver driver,
             ISpecifiesDualDomainDevice configuration)
        {
            if (driver == null || configuration == null)
            {
                return;
            }
            driver.MadiOnBlacklight.ApplyDualDomainChannelsConfiguration(configuration, FilterIo);
        }

        /// <summary>
        /// Called back with the full domain list. The result depends on the console sample rate
        /// read at the moment of the call, not on any rate held by the driver.
        /// </summary>
        private Domain[] FilterIo(Domain[] domains)
        {
            var sampleRate = PRIRORA.ConsoleIO.ConsoleSampleRateStatus.Instance.SampleRate;
            if (sampleRate.HasValue)
            {
                var rate = sampleRate.GetValueOrDefault();
                switch (rate)
                {
                    case SampleRate.Rate48k:
                        // At 48k only the first 256 domains are kept. Take returns fewer if the
                        // array is shorter.
                        return domains.Take(256).ToArray();
                    case SampleRate.Rate96k:
                        var channelCount = SampleRateExtensions.MadiConnectionChannelCount(SampleRate.Rate96k);
                        var filtered = new System.Collections.Generic.List<Domain>();
                        // At 96k, eight connections are walked in blocks twice the per-connection
                        // channel count, and only the first channelCount domains of each block are
                        // kept. For example, with a channelCount of 32, connection 2 starts at
                        // offset 128 and keeps domains 128 to 159. Skip and Take yield fewer items
                        // when the array runs out.
                        for (var connection = 0; connection < 8; connection++)
                        {
                            int offset = channelCount * 2 * connection;
                            filtered.AddRange(domains.Skip(offset).Take(channelCount));
                        }
                        return filtered.ToArray();
                }
            }
            // Reached when no rate is known or the rate is neither 48k nor 96k, so the domains are
            // never passed through unfiltered.
            throw new InvalidOperationException("FilterIo: Invalid sample rate.");
        }
    }
}

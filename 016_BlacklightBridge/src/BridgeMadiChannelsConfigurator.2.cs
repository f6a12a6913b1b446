/*
 * Keeps each Bridge-configured Blacklight port's MADI channel layout in step with its dual-domain
 * configuration. At construction, it subscribes to every primary port driver's device-type and
 * sample-rate change events. Both events lead to ReconfigurePort, which skips non-Bridge ports,
 * fetches the configuration for the port's TDM port number, and applies it.
 * ApplyDualDomainConfiguration is the entry point for callers that already hold a configuration.
 * Every application goes through FilterIo, which trims the domain list to match the console sample
 * rate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.Blacklight;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PriroraAssert = PRIRORA.UtilsLib.PriroraAssert;

namespace Blacklight.Bridge
{
    /// <summary>
    ///     Configures Blacklight input output for Dante as appropriate to the current system.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class BridgeMadiChannelsConfigurator : IBlacklightBridgeInitComponent
    {
        private readonly BlacklightPortDriversManager portDriversManager;
        private readonly IProvidesBlacklightBridgeDualDomainDevices dualDomainDevicesProvider;

        [ImportingConstructor]
        public BridgeMadiChannelsConfigurator(BlacklightPortDriversManager portDriversManager, IProvidesBlacklightBridgeDualDomainDevices dualDomainDevicesProvider)
        {
            this.portDriversManager = portDriversManager;
            this.dualDomainDevicesProvider = dualDomainDevicesProvider;

            // Subscriptions are made once here, so only drivers listed at construction receive
            // these handlers.
            foreach (var portDriver in this.portDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                portDriver.ConfiguredDeviceTypeChanged += OnConfiguredDeviceTypeChanged;
                portDriver.SampleRateChanged += OnSampleRateChanged;
            }
        }

        internal void ApplyDualDomainConfiguration([NotNull] ISpecifiesDualDomainDevice config)
        {
            PriroraAssert.Assert(config != null);
            // Looks up the main DSP port for this TDM port number; the port may be null, and the
            // check below then skips it.
            var port = portDriversManager.GetMainDspPrimaryBlacklightPortDriver(config.TdmPortNumber);
            if (port != null && port.IsConfiguredDeviceTypeBridge)
            {
                ApplyConfiguration(port, config);
            }
        }

        /// <summary>
        ///     Called every time a port configuration changes so we can reconfigure Dante every time.
        /// </summary>
        private void OnConfiguredDeviceTypeChanged(object sender, EventArgs e)
        {
            // Events raised by anything other than a primary port driver are ignored.
            var port = sender as PrimaryBlacklightPortDriver;
            if (port == null)
            {
                return;
            }

            ReconfigurePort(port);
        }

        /// <summary>
        ///     Called every time a sample rate changes so we can reconfigure Dante every time there is a sample rate transition.
        /// </summary>
        private void OnSampleRateChanged(object sender, EventArgs e)
        {
            var port = sender as PrimaryBlacklightPortDriver;
            if (port == null)
            {
                return;
            }

            ReconfigurePort(port);
        }

        private void ReconfigurePort(PrimaryBlacklightPortDriver port)
        {
            // Ports not configured as Bridge are left alone, even after a sample-rate change.
            if (!port.IsConfiguredDeviceTypeBridge)
            {
                return;
            }

            // Converts the port's index in range to a regular TDM port number under Main
            // regularity, which is the key the provider expects.
            ISpecifiesDualDomainDevice configuration = dualDomainDevicesProvider.GetConfigurationAtTdmPortNumber(AssignerRegularityHelper.ToRegular(AssignerRegularity.Main, port.IndexInRange));
            ApplyConfiguration(port, configuration);
        }

        private void ApplyConfiguration(PrimaryBlacklightPortDriver port, ISpecifiesDualDomainDevice configuration)
        {
            // When the provider has no configuration for the port, nothing is applied.
            if (port == null || configuration == null)
            {
                return;
            }

            // FilterIo is handed over as the filter for this port's dual-domain domain list.
            port.MadiOnBlacklight.ApplyDualDomainChannelsConfiguration(configuration, FilterIo);
        }

        private Domain[] FilterIo(Domain[] domains)
        {
            // Uses the console-wide sample rate at the moment of filtering, not a rate stored on
            // the port.
            SampleRate? currentSampleRate = ConsoleSampleRateStatus.Instance.SampleRate;
            if (currentSampleRate != null)
            {
                switch (currentSampleRate.Value)
                {
                    case SampleRate.SampleRate48k:
                        // At 48k, the first 256 domains are kept and the rest are dropped; a
                        // shorter list is returned whole.
                        return domains.Take(256).ToArray();

                    case SampleRate.SampleRate96k:
                    {
                        // Number of domains kept from each of the eight blocks.
                        UInt16 stereoChannelCount = SampleRate.SampleRate96k.MadiConnectionChannelCount();
                        var filteredDomainArray = new List<Domain>();

                        for (var portIndex = 0; portIndex < 8; portIndex++)
                        {
                            // Each block starts at twice the channel count. For a count c, blocks
                            // start at 0, 2c, 4c up to 14c, each keeping c domains, so at most 8c
                            // domains are returned.
                            Int32 start = stereoChannelCount * 2 * portIndex;
                            filteredDomainArray.AddRange(domains.Skip(start).Take(stereoChannelCount));
                        }

                        return filteredDomainArray.ToArray();
                    }
                }
            }

            // Reached when the sample rate is unknown (null) or is neither 48k nor 96k, so those
            // cases fail instead of applying an unfiltered layout.
            throw new InvalidOperationException("FilterIo: Invalid sample rate.");
        }
    }
}

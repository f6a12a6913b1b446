/*
 * Applies dual-domain channel configurations to the MADI side of primary Blacklight ports that are
 * configured as bridges. Work arrives two ways: an explicit ApplyConfiguration call from the
 * configuration change handler, or a port's device-type or sample-rate event. Both paths end in
 * ApplyChannelsConfiguration. That method hands FilterIo to the port so the channel set is trimmed
 * to fit the console's current sample rate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace Blacklight.Bridge
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class BridgeMadiChannelsConfigurator : IBlacklightBridgeInitComponent
    {
        private readonly BlacklightPortDriversManager portDriversManager;
        private readonly IProvidesBlacklightBridgeDualDomainDevices dualDomainDevicesProvider;

        [ImportingConstructor]
        public BridgeMadiChannelsConfigurator(BlacklightPortDriversManager portDriversManager, IProvidesBlacklightBridgeDualDomainDevices dualDomainDevicesProvider)
        {
            this.portDriversManager = portDriversManager;
            this.dualDomainDevicesProvider = dualDomainDevicesProvider;
            {
                // Handlers are attached to the ports listed when this object is built. Both events
                // lead to the same re-application.
                foreach (var primaryPort in this.portDriversManager.AllPrimaryBlacklightPortDrivers)
                {
                    primaryPort.ConfiguredDeviceTypeChanged += OnConfiguredDeviceTypeChanged;
                    primaryPort.SampleRateChanged += OnSampleRateChanged;
                }
            }
        }

        internal void ApplyConfiguration(ISpecifiesDualDomainDevice configuration)
        {
            PriroraAssert.Assert(configuration != null);
            var primaryPort = portDriversManager.GetMainDspPrimaryBlacklightPortDriver(configuration.TdmPortNumber);
            // Ports that are missing or not configured as bridges are skipped without error.
            if (primaryPort != null && primaryPort.IsConfiguredDeviceTypeBridge)
            {
                ApplyChannelsConfiguration(primaryPort, configuration);
            }
        }

        private void OnConfiguredDeviceTypeChanged(object sender, EventArgs e)
        {
            {
                // Senders that are not primary port drivers are ignored.
                if (!(sender is PrimaryBlacklightPortDriver primaryPort))
                {
                    return;
                }
                UpdatePortConfiguration(primaryPort);
            }
        }

        private void OnSampleRateChanged(object sender, EventArgs e)
        {
            {
                if (!(sender is PrimaryBlacklightPortDriver primaryPort))
                {
                    return;
                }
                UpdatePortConfiguration(primaryPort);
            }
        }

        private void UpdatePortConfiguration(PrimaryBlacklightPortDriver primaryPort)
        {
            if (!primaryPort.IsConfiguredDeviceTypeBridge)
            {
                return;
            }

            // Converts the driver's IndexInRange with Base1 regularity to get the TDM port number
            // for the configuration lookup.
            var configuration = dualDomainDevicesProvider.GetConfigurationAtTdmPortNumber(
                AssignerRegularityHelper.ToRegular(AssignerRegularity.Base1, primaryPort.IndexInRange));
            ApplyChannelsConfiguration(primaryPort, configuration);
        }

        private void ApplyChannelsConfiguration(PrimaryBlacklightPortDriver primaryPort, ISpecifiesDualDomainDevice configuration)
        {
            // A null configuration, such as when no device is configured at that port, leaves the
            // port unchanged.
            if (primaryPort != null && configuration != null)
            {
                primaryPort.MadiOnBlacklight.ApplyDualDomainChannelsConfiguration(configuration, FilterIo);
            }
        }

        /// <summary>
        /// At 48 kHz this keeps the first 256 domains. At 96 kHz it takes n =
        /// MadiConnectionChannelCount(96 kHz) domains from each of 8 blocks that start 2n apart.
        /// For example, with n = 32 it keeps domains 0–31, 64–95, and so on up to 448–479, giving
        /// 256 in total. Short input yields fewer domains without error.
        /// </summary>
        private Domain[] FilterIo(Domain[] domains)
        {
            var sampleRate = ConsoleSampleRateStatus.Instance.SampleRate;
            if (sampleRate != null)
            {
                switch (sampleRate.Value)
                {
                    case SampleRate.Rate48KhzDefault:
                        return domains.Take(256).ToArray();
                    case SampleRate.Rate96Khz:
                        var numRequiredMadiPortConnectionChannels = SampleRateExtensions.MadiConnectionChannelCount(SampleRate.Rate96Khz);
                        List<Domain> baseLayer = new List<Domain>();
                        for (int i = 0; i < 8; i++)
                        {
                            int channelOffset = numRequiredMadiPortConnectionChannels * 2 * i;
                            baseLayer.AddRange(domains.Skip(channelOffset).Take(numRequiredMadiPortConnectionChannels));
                        }

                        return baseLayer.ToArray();
                }
            }

            // Reached when the sample rate is unknown (null) or is neither of the two handled
            // rates.
            throw new InvalidOperationException("FilterIo: Invalid sample rate.");
        }
    }
}

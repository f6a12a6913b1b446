using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.NetworkTypes;
using PRIRORA.DualDomainRouting;
using PRIRORA.Blacklight;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.UtilsLib;
using PRIRORA.ConsoleIO;
using PRIRORA.BulkIO;
using PRIRORA.SolraLor.Domains;

namespace Blacklight.Bridge
{
    /// <summary>
    /// Applies the Bridge channel configuration to the MADI ports of Bridge configured Blacklight ports.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    sealed class BridgeMadiChannelsConfigurator : IBlacklightBridgeInitComponent
    {
        readonly BlacklightPortDriversManager _BlacklightDriversManager;
        readonly IProvidesBlacklightBridgeDualDomainDevices _ConfiguredBridgeDeviceDetector;

        /// <summary>
        /// Initialises a new instance of the <see cref="BridgeMadiChannelsConfigurator"/> class.
        /// </summary>
        [ImportingConstructor]
        public BridgeMadiChannelsConfigurator(
            BlacklightPortDriversManager BlacklightDriversManager,
            IProvidesBlacklightBridgeDualDomainDevices ConfiguredBridgeDeviceDetector
            )
        {
            _BlacklightDriversManager = BlacklightDriversManager;
            _ConfiguredBridgeDeviceDetector = ConfiguredBridgeDeviceDetector;

            // Only the primary port drivers that exist when this shared part is built get these
            // handlers; ports added later are not subscribed.
            foreach (var port in BlacklightDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                // Handle deviceConfiguration changes due to user input.
                port.ConfiguredDeviceTypeChanged += OnConfiguredDeviceTypeChanged;
                // Handle deviceConfiguration changes due to driver initialisation.
                port.SampleRateChanged += OnPortSampleRateChanged;
            }
        }

        /// <summary>
        /// Applies the changed device configuration to its port when the port is configured as a Bridge.
        /// </summary>
        /// <param name="BridgeConfiguration"></param>
        internal void HandleDualDomainConfigChanged(ISpecifiesDualDomainDevice BridgeConfiguration)
        {
            // The null check is an assertion only; a null configuration would still throw on the
            // next line.
            PriroraAssert.Assert(BridgeConfiguration != null);

            // A port that is missing or not configured as a Bridge leaves the change unapplied; it
            // is picked up later by UpdatePortConfiguration.
            var primaryPortDriver = _BlacklightDriversManager.GetMainDspPrimaryBlacklightPortDriver(BridgeConfiguration.TdmPortNumber);
            if (primaryPortDriver != null && primaryPortDriver.IsConfiguredDeviceTypeBridge)
            {
                HideTreeNode(primaryPortDriver, BridgeConfiguration);
            }
        }

        /// <summary>
        /// Updates the port when its configured device type changes.
        /// </summary>
        void OnConfiguredDeviceTypeChanged(object sender, EventArgs e)
        {
            // Any sender other than a primary port driver is ignored.
            var port = sender as PrimaryBlacklightPortDriver;
            if (port == null)
            {
                return;
            }
            UpdatePortConfiguration(port);
        }

        /// <summary>
        /// Updates the port when its sample rate changes.
        /// </summary>
        void OnPortSampleRateChanged(object sender, EventArgs e)
        {
            var port = sender as PrimaryBlacklightPortDriver;
            if (port == null)
            {
                return;
            }
            UpdatePortConfiguration(port);
        }

        /// <summary>
        /// Applies the Bridge configuration of the port, if it is configured as a Bridge.
        /// </summary>
        /// <param name="port"></param>
        void UpdatePortConfiguration(PrimaryBlacklightPortDriver port)
        {
            // Ports set to another device type keep their channel configuration untouched.
            if (!port.IsConfiguredDeviceTypeBridge)
            {
                return;
            }

            // Find Bridge deviceConfiguration
            var bridgeConfig = _ConfiguredBridgeDeviceDetector.GetConfigurationAtTdmPortNumber(AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBlacklightCard, port.IndexInRange));

            // The configuration lookup may return null when no Bridge is configured at that TDM
            // port; HideTreeNode then does nothing.
            HideTreeNode(port, bridgeConfig);
        }

        // Apply the Bridge channel configuration to the MADI ports of the port.
        void HideTreeNode(PrimaryBlacklightPortDriver port, ISpecifiesDualDomainDevice bridgeConfig)
        {
            // if no port or configuration; then quit
            if (port == null || bridgeConfig == null)
            {
                return;
            }

            port.MadiOnBlacklight.ApplyDualDomainChannelsConfiguration(bridgeConfig, FilterIo);
        }

        /// <summary>
        /// Picks the MADI channels passed on at the console's current sample rate; any rate other
        /// than the two below throws.
        /// </summary>
        Domain[] FilterIo(Domain[] madiIOs)
        {
            switch (ConsoleSampleRateStatus.Instance.SampleRate)
            {
                case SampleRate.Rate48000:
                    // At this rate only the first 256 channels are kept; shorter input is returned
                    // whole.
                    return madiIOs.Take(256).ToArray();
                case SampleRate.Rate96000:
                    // With a channel count per connection of n, block i keeps channels 2n*i to
                    // 2n*i+n-1, so every other block of n is dropped. For n = 32 that keeps 0-31,
                    // 64-95, ... up to 448-479.
                    var mask = SampleRate.Rate96000.MadiConnectionChannelCount();
                    var toReturn = new List<Domain>();
                    // Eight connections are read; slices past the end of the array come back
                    // empty.
                    for (int i = 0; i < 8; i++)
                    {
                        var start = mask * 2 * i;
                        toReturn.AddRange(madiIOs.Skip(start).Take(mask));
                    }

                    return toReturn.ToArray();
                default:
                    throw new InvalidOperationException("FilterIo: Invalid sample rate.");
            }
        }
    }
}

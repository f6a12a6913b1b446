/*
 * Keeps the MADI channel allocation of Blacklight ports configured as path converters in step with
 * the dual-domain configuration. The constructor subscribes once to dual-domain configuration
 * changes and to the device-type and sample-rate events of each primary port driver that exists at
 * that time. Every handler ends in AllocatePath, which runs only when both a driver and a
 * configuration are found. AllocatePath passes FilterIo to the port's MADI, and FilterIo trims the
 * allocated domains according to the console sample rate.
 */
namespace BlacklightIIBridge.DualDomain
{
    using PRIRORA.BlacklightIIBridge.Driver;
    using PRIRORA.BlacklightIIBridge.DualDomain;
    using PRIRORA.DualDomainRouting;
    using PRIRORA.IODevice;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.Blacklight;
    using PRIRORA.ConsoleIO;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.UtilsLib;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using PRIRORA.BulkIO;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (IBlacklightBridgeInitComponent))]
    internal sealed class PathConverter : IBlacklightBridgeInitComponent
    {
        #region Construction and destruction

        [ImportingConstructor]
        public PathConverter(BlacklightPortDriversManager blacklightPortDriversManager, IProvidesBlacklightBridgeDualDomainDevices dualDomainDevices,
            ConsoleSampleRateStatus consoleSampleRateStatus)
        {
            _blacklightPortDriversManager = blacklightPortDriversManager;
            _dualDomainDevices = dualDomainDevices;
            _consoleSampleRateStatus = consoleSampleRateStatus;


            _dualDomainDevices.ConfigurationChanged += OnDualDomainConfigurationChanged;

            foreach (PrimaryBlacklightPortDriver primaryBlacklightPortDriver in _blacklightPortDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                primaryBlacklightPortDriver.ConfiguredDeviceTypeChanged += OnBlacklightDeviceConfiguredDeviceTypeChanged;
                primaryBlacklightPortDriver.SampleRateChanged += OnBlacklightPortDriverSampleRateChanged;
            }
        }

        #endregion

        #region Event Handlers

        private void OnDualDomainConfigurationChanged(object sender, DualDomainRoutingConfigurationEventArgs e)
        {
            // Only the first configuration carried by the event is handled, and an empty list
            // gives null here.
            ISpecifiesDualDomainDevice configuration = e.Configurations.FirstOrDefault();
            PriroraAssert.Assert(configuration != null);
            // The driver is looked up by the configuration's TDM port number and may be null,
            // which the next check handles.
            PrimaryBlacklightPortDriver blacklightPortDriver = _blacklightPortDriversManager.GetMainDspPrimaryBlacklightPortDriver(configuration.TdmPortNumber);

            if (blacklightPortDriver != null && blacklightPortDriver.ConfiguredDeviceType == BlacklightDeviceType.PathConverter)
            {
                AllocatePath(blacklightPortDriver, configuration);
            }
        }

        private void OnBlacklightDeviceConfiguredDeviceTypeChanged(object sender, EventArgs e)
        {
            // Events from senders that are not primary port drivers are ignored.
            var blacklightDriver = sender as PrimaryBlacklightPortDriver;
            if (blacklightDriver != null)
            {
                UpdatePath(blacklightDriver);
            }
        }

        private void OnBlacklightPortDriverSampleRateChanged(object sender, EventArgs e)
        {
            var blacklightDriver = sender as PrimaryBlacklightPortDriver;
            if (blacklightDriver != null)
            {
                UpdatePath(blacklightDriver);
            }
        }

        /// <summary>
        /// Both driver events come here, so a change of device type or sample rate reapplies the
        /// path only while the driver is still a path converter.
        /// </summary>
        private void UpdatePath(PrimaryBlacklightPortDriver blacklightDriver)
        {
            if (blacklightDriver.ConfiguredDeviceType != BlacklightDeviceType.PathConverter)
            {
                return;
            }

            // The driver's index in range is converted with ToRegular so that it matches the port
            // numbering used by the dual-domain configuration lookup.
            ISpecifiesDualDomainDevice configuration =
                _dualDomainDevices.GetConfigurationAtTdmPortNumber(AssignerRegularity.PortNumber.ToRegular(blacklightDriver.IndexInRange));

            AllocatePath(blacklightDriver, configuration);
        }

        private void AllocatePath(PrimaryBlacklightPortDriver blacklightPortDriver, ISpecifiesDualDomainDevice configuration)
        {
            // A port with no dual-domain configuration makes this a no-op.
            if (blacklightPortDriver == null || configuration == null)
            {
                return;
            }

            blacklightPortDriver.MadiOnBlacklight
                .ApplyDualDomainChannelsConfiguration(configuration, FilterIo);
        }

        /// <summary>
        /// At low rate the first 256 domains are kept. At high rate each of 8 blocks of twice the
        /// connection size keeps only its first half. For example, with a connection count of 32
        /// this keeps domains 0–31, 64–95 and so on up to 448–479, 256 in all. Skip and Take return
        /// fewer items rather than failing when the input is short. A null or other sample rate
        /// throws.
        /// </summary>
        private Domain[] FilterIo(Domain[] allocatedMadiResourcesToDevice)
        {
            SampleRate? sampleRate = _consoleSampleRateStatus.SampleRate;
            if (sampleRate != null)
            {
                switch (sampleRate.Value)
                {
                    case SampleRate.Low:
                    {
                        return allocatedMadiResourcesToDevice.Take(2 * 128).ToArray();
                    }
                    case SampleRate.High:
                    {
                        ushort channelsInNx = SampleRate.High.MadiConnectionChannelCount();
                        var doped = new List<Domain>();

                        for (int i = 0; i < 8; i++)
                        {
                            int start = channelsInNx * 2 * i;

                            doped.AddRange(allocatedMadiResourcesToDevice.Skip(start).Take((int) channelsInNx));
                        }

                        return doped.ToArray();
                    }
                }
            }

            throw new InvalidOperationException("FilterIo: Invalid sample rate.");
        }

        #endregion

        private readonly BlacklightPortDriversManager _blacklightPortDriversManager;
        private readonly IProvidesBlacklightBridgeDualDomainDevices _dualDomainDevices;
        private readonly ConsoleSampleRateStatus _consoleSampleRateStatus;
    }
}

/*
 * Keeps the MADI channel routing of bridge-type Blacklight ports in line with the dual domain
 * device configuration stored for their TDM port. Changes start either from a port driver's device
 * type or sample rate events, or from GenerateControl, which ToolboxService calls after a
 * configuration change. Both paths look up the driver and config for the same port and meet in
 * AttachFile. AttachFile hands the config to the driver's MadiOnBlacklight with ToggleClient as
 * the filter that trims the domain list to the current sample rate.
 */
namespace Blacklight.Bridge
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using PRIRORA.Blacklight;
    using PRIRORA.BlacklightIIBridge.Driver;
    using PRIRORA.BlacklightIIBridge.DualDomain;
    using PRIRORA.BulkIO;
    using PRIRORA.ConsoleIO;
    using PRIRORA.DualDomainRouting;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Updates the MADI routing whenever the blacklight port 
    /// configured device type or sample rate changes.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class QueueScope : IBlacklightBridgeInitComponent
    {
        /// <summary>
        /// Used both to subscribe to each primary driver's events and to find a driver by TDM port
        /// number.
        /// </summary>
        private readonly BlacklightPortDriversManager outputCollection;
        /// <summary>
        /// Gives the dual domain device configuration stored for a regular TDM port number.
        /// </summary>
        private readonly IProvidesBlacklightBridgeDualDomainDevices childWrapper;

        [ImportingConstructor]
        public QueueScope(
            BlacklightPortDriversManager outputCollection,
            IProvidesBlacklightBridgeDualDomainDevices childWrapper)
        {
            this.outputCollection = outputCollection;
            this.childWrapper = childWrapper;

            // Subscribes only to the drivers listed when the constructor runs; both events lead to
            // the same re-apply path.
            foreach (var driver in this.outputCollection.AllPrimaryBlacklightPortDrivers)
            {
                driver.ConfiguredDeviceTypeChanged += ShowEmulator;
                driver.SampleRateChanged += CleanDatabase;
            }
        }

        /// <summary>
        /// Maps the changed config's TdmPortNumber to its main DSP primary driver and re-applies
        /// the MADI channels, but only when that driver exists and is configured as a bridge.
        /// </summary>
        internal void GenerateControl(ISpecifiesDualDomainDevice outputCollection)
        {
            PriroraAssert.Assert(outputCollection != null);

            PrimaryBlacklightPortDriver blPrimaryDriver =
                this.outputCollection.GetMainDspPrimaryBlacklightPortDriver(outputCollection.TdmPortNumber);

            if (blPrimaryDriver != null)
            {
                if (blPrimaryDriver.IsConfiguredDeviceTypeBridge)
                {
                    AttachFile(blPrimaryDriver, outputCollection);
                }
            }
        }

        /// <summary>
        /// Ignores senders that are not primary port drivers; the device type decides whether the
        /// port is handled at all.
        /// </summary>
        private void ShowEmulator(
            object outputCollection,
            EventArgs childWrapper)
        {
            if (!(outputCollection is PrimaryBlacklightPortDriver blPrimaryDriver))
            {
                return;
            }

            ExtractAction(blPrimaryDriver);
        }

        /// <summary>
        /// Same path as ShowEmulator; a sample rate change matters because ToggleClient picks
        /// channels by rate.
        /// </summary>
        private void CleanDatabase(
            object outputCollection,
            EventArgs childWrapper)
        {
            if (!(outputCollection is PrimaryBlacklightPortDriver blPrimaryDriver))
            {
                return;
            }

            ExtractAction(blPrimaryDriver);
        }

        /// <summary>
        /// Opposite direction to GenerateControl: converts the driver's IndexInRange to a regular
        /// TDM port number and fetches that port's config, leaving ports not configured as a bridge
        /// untouched.
        /// </summary>
        private void ExtractAction(PrimaryBlacklightPortDriver outputCollection)
        {
            if (!outputCollection.IsConfiguredDeviceTypeBridge)
            {
                return;
            }

            var otherDeviceConfig =
                this.childWrapper.GetConfigurationAtTdmPortNumber(
                    AssignerRegularityHelper.ToRegular(AssignerRegularity.BlacklightPort, outputCollection.IndexInRange));
            this.AttachFile(outputCollection, otherDeviceConfig);
        }

        /// <summary>
        /// A null driver or a missing config for the port means there is nothing to apply, so it
        /// returns without calling the driver.
        /// </summary>
        private void AttachFile(PrimaryBlacklightPortDriver outputCollection, ISpecifiesDualDomainDevice childWrapper)
        {
            if (outputCollection == null || childWrapper == null)
            {
                return;
            }

            // ToggleClient is passed as a callback that narrows the domain list, and it reads the
            // console-wide sample rate rather than the driver's.
            outputCollection.MadiOnBlacklight.ApplyDualDomainChannelsConfiguration(
                childWrapper,
                ToggleClient);
        }

        /// <summary>
        /// Throws InvalidOperationException when no sample rate is known or when the rate is
        /// neither Single nor Double.
        /// </summary>
        private Domain[] ToggleClient(Domain[] outputCollection)
        {
            var sampleRate = ConsoleSampleRateStatus.Instance.SampleRate;
            if (sampleRate == null)
            {
                throw new InvalidOperationException("FilterIo: Invalid sample rate.");
            }

            switch (sampleRate)
            {
                case SampleRate.Single:
                    // Keeps the first 256 domains in order; if fewer are supplied, Take returns
                    // them all.
                    return outputCollection.Take(256).ToArray();
                case SampleRate.Double:
                    // With n as the per-connection channel count at double rate, pass i keeps
                    // indexes 2ni to 2ni+n-1, so eight blocks of n are kept and the n after each
                    // is skipped; for example, i = 1 yields 2n to 3n-1.
                    var domainCount = SampleRateExtensions.MadiConnectionChannelCount(
                        SampleRate.Double);
                    var domainList = new System.Collections.Generic.List<Domain>();
                    for (int i = 0;
                        i < 8;
                        i++)
                    {
                        int startDomainIndex = domainCount * 2 * i;
                        domainList.AddRange(outputCollection.Skip(startDomainIndex).Take(domainCount));
                    }

                    return domainList.ToArray();
            }

            // Reached for any non-null rate not handled by the switch.
            throw new InvalidOperationException("FilterIo: Invalid sample rate.");
        }
    }
}

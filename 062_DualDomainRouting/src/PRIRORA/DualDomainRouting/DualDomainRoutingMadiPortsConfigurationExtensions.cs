namespace PRIRORA.DualDomainRouting
{
    using System.Linq;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using global::DualDomainRouting;
    using SolraLor.Domains;
    using PRIRORA.BulkIO;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Provides methods for configuring MADI ports for Dante DDR.
    /// </summary>
    public static class DualDomainRoutingMadiPortsConfigurationExtensions
    {
        /// <summary>
        /// A delegate used to filter IO domains.
        /// </summary>
        /// <param name="io">The domains to filter.</param>
        /// <returns>The filtered domains.</returns>
        public delegate Domain[] FilterDelegate(Domain[] io);

        /// <summary>
        /// The severity trace source
        /// </summary>
        private static readonly SeverityTraceSource severityTraceSource =
            new SeverityTraceSource("DualDomainRoutingMadiPortsConfigurationExtensions");

        /// <summary>
        /// Applies a Dante Dual Domain configuration to the channels of a MADI port range.
        /// </summary>
        /// <param name="madiPortRangeDriver">The MADI port range device driver.</param>
        /// <param name="dualDomainDeviceConfiguration">The Dante Dual Domain device configuration.</param>
        /// <param name="ioFilter">The IO filter.</param>
        [SuppressMessage(
            "Microsoft.Maintainability",
            "CA1506:AvoidExcessiveClassCoupling",
            Justification = "Many parameters need to be configured.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "4", Justification = "Nulls are asserted, but the warning persists.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Nulls are asserted, but the warning persists.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "3", Justification = "Nulls are asserted, but the warning persists.")]
        public static void ApplyDualDomainChannelsConfiguration(
            this MadiPortRangeDriver madiPortRangeDriver,
            ISpecifiesDualDomainDevice dualDomainDeviceConfiguration,
            FilterDelegate ioFilter = null)
        {
            PriroraAssert.Assert(madiPortRangeDriver != null, "madiPortRangeDriver != null");
            PriroraAssert.Assert(dualDomainDeviceConfiguration != null, "dualDomainDeviceConfiguration != null");

            // Only the main DSP core primary ports are included. Other port driver types are
            // skipped.
            var madiPortNetDomains = GetMadiPortNetDomains(madiPortRangeDriver);
            var inputDomains = madiPortNetDomains.GetDomains();
            var outputDomains = madiPortNetDomains.GetOutputDomains();
            if (ioFilter != null)
            {
                // With a filter, every channel is first reset to dual domain, so channels the
                // filter drops do not keep an old tie-line mark.
                inputDomains.ForEach(domain => domain.ConfigureAsDualDomain());
                outputDomains.ForEach(domain => domain.ConfigureAsDualDomain());
                inputDomains = ioFilter.Invoke(inputDomains);
                outputDomains = ioFilter.Invoke(outputDomains);
            }

            // For each direction, tie-line channels are marked first and dual domain channels
            // second. A channel picked by both selections ends up as a dual domain channel.
            inputDomains.ConfigureVirtualTieLineChannels(dualDomainDeviceConfiguration.DualDomainChannelsInputConfiguration);
            inputDomains.ConfigureDualDomainRoutingChannels(dualDomainDeviceConfiguration.DualDomainChannelsInputConfiguration);
            outputDomains.ConfigureVirtualTieLineChannels(dualDomainDeviceConfiguration.DualDomainChannelsOutputConfiguration);
            outputDomains.ConfigureDualDomainRoutingChannels(dualDomainDeviceConfiguration.DualDomainChannelsOutputConfiguration);
            // Slot connection state is recomputed only after all channels have been marked, so it
            // reflects the final layers.
            madiPortNetDomains.HandleIoUpdated();
        }

        /// <summary>
        /// Gets the MADI port net domains of the main DSP core primary MADI ports of a MADI port range.
        /// </summary>
        /// <param name="madiPortRangeDriver">The MADI port range device driver.</param>
        /// <returns>The MADI port net domains.</returns>
        private static MadiPortNetDomains[] GetMadiPortNetDomains(MadiPortRangeDriver madiPortRangeDriver)
        {
            return madiPortRangeDriver.PrimaryMadiPortDrivers
                .OfType<MainDspCorePrimaryMadiPortDriver>()
                .Select(madiPortDriver => madiPortDriver.MadiPortNetDomains)
                .ToArray();
        }

        /// <summary>
        /// Gets the input domains for a sequence of MADI port net domains.
        /// </summary>
        /// <param name="madiPortNetDomains">The MADI port net domains.</param>
        /// <returns>The input domains.</returns>
        [SuppressMessage(
            "Microsoft.Maintainability",
            "CA1502:AvoidExcessiveComplexity",
            Justification = "Fastest Way to get the job done!")]
        private static Domain[] GetDomains(this MadiPortNetDomains[] madiPortNetDomains)
        {
            PriroraAssert.Assert(madiPortNetDomains != null, "madiPortNetDomains != null");
            // Input domains are concatenated in port order. An empty port range gives an empty
            // array.
            return madiPortNetDomains.SelectMany(netDomains => netDomains.InputDomains).ToArray();
        }

        /// <summary>
        /// Gets the output domains for a sequence of MADI port net domains.
        /// </summary>
        /// <param name="madiPortNetDomains">The MADI port net domains.</param>
        /// <returns>The output domains.</returns>
        [SuppressMessage(
            "Microsoft.Maintainability",
            "CA1502:AvoidExcessiveComplexity",
            Justification = "Fastest Way to get the job done!")]
        private static Domain[] GetOutputDomains(this MadiPortNetDomains[] madiPortNetDomains)
        {
            PriroraAssert.Assert(madiPortNetDomains != null, "madiPortNetDomains != null");
            return madiPortNetDomains.SelectMany(netDomains => netDomains.OutputDomains).ToArray();
        }

        /// <summary>
        /// Configures the virtual tie line channels among the domains.
        /// </summary>
        /// <param name="domains">The domains.</param>
        /// <param name="dualDomainChannelsConfiguration">The dual domain channels configuration.</param>
        private static void ConfigureVirtualTieLineChannels(
            this Domain[] domains,
            ISpecifiesDualDomainChannelsConfiguration dualDomainChannelsConfiguration)
        {
            PriroraAssert.Assert(domains != null, "domains != null");
            PriroraAssert.Assert(dualDomainChannelsConfiguration != null, "dualDomainChannelsConfiguration != null");

            foreach (var domain in domains.SelectVirtualTieLinesChannels(dualDomainChannelsConfiguration))
            {
                severityTraceSource.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    $"Configuring {domain.Address} as VTL.");
                domain.ConfigureAsVirtualTieLine();
            }
        }

        /// <summary>
        /// Configures the dual domain routing channels among the domains.
        /// </summary>
        /// <param name="domains">The domains.</param>
        /// <param name="dualDomainChannelsConfiguration">The dual domain channels configuration.</param>
        private static void ConfigureDualDomainRoutingChannels(
            this Domain[] domains,
            ISpecifiesDualDomainChannelsConfiguration dualDomainChannelsConfiguration)
        {
            PriroraAssert.Assert(domains != null, "domains != null");
            PriroraAssert.Assert(dualDomainChannelsConfiguration != null, "dualDomainChannelsConfiguration != null");

            foreach (var domain in domains.SelectDualDomainRoutingChannels(dualDomainChannelsConfiguration))
            {
                severityTraceSource.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    $"Configuring {domain.Address} as DDR.");
                domain.ConfigureAsDualDomain();
            }
        }

        /// <summary>
        /// Handles the io updated.
        /// </summary>
        /// <param name="madiPortNetDomains">The MADI port net domains.</param>
        private static void HandleIoUpdated(this MadiPortNetDomains[] madiPortNetDomains)
        {
            foreach (var slot in madiPortNetDomains.Select(netDomains => netDomains.NetSlot))
            {
                // A slot counts as connected when at least one of its sub-domains is a virtual tie
                // line.
                slot.IsConnected = slot.SubDomains.Any(domain => domain.IsVirtualTieLine());
            }
        }
    }
}

/*
 * Works out how many VTLs may still be permitted on the LDE. The result is the MADI channel
 * capacity minus the highest channel count in use in any Dante direction, floored at 0. The class
 * creates its own TDM channel-count reporter, imports the shared usage reporter and recalculates
 * on change events from either.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using LiveDanteExpansion.DualDomain;
using PRIRORA.DualDomainRouting.Reporting;

namespace PRIRORA.LiveDanteExpansion.DualDomain.Reporting
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public sealed class LdeMaxPermittedVtlsReporter : MaxPermittedVtlsReporter
    {
        private readonly LdeMaxAccessibleTdmChannelCountReporter maximumAccessibleTdmChannelsReporter;
        private readonly LdeDeviceResourcesUsageReporter ldeUsageReporter;

        [ImportingConstructor]
        private LdeMaxPermittedVtlsReporter(
            LdeDeviceResourcesUsageReporter ldeUsageReporter)
        {
            maximumAccessibleTdmChannelsReporter = new LdeMaxAccessibleTdmChannelCountReporter();
            this.ldeUsageReporter = ldeUsageReporter;

            // Both events share Update. RefreshMaximumVtls is called once at the end, so
            // MaximumVtls is valid right after construction.
            maximumAccessibleTdmChannelsReporter.MaximumAccessibleTdmChannelsChanged += Update;
            ldeUsageReporter.UsageChanged += Update;

            RefreshMaximumVtls();
        }

        private void Update(object sender, EventArgs e)
        {
            RefreshMaximumVtls();
        }

        protected override uint HighestDdrCount
        { 
            // LINQ Max throws InvalidOperationException if BandwidthUsageByDanteDirection is
            // empty.
            get { return ldeUsageReporter.Usage.BandwidthUsageByDanteDirection.Values.Select(bandwidthUsage => bandwidthUsage.ChannelsInUse).Max(); }
        }

        protected override void RefreshMaximumVtls()
        {
            var maximumAccessibleTdmChannels = maximumAccessibleTdmChannelsReporter.MaximumAccessibleTdmChannels;
            var highestDdrCount = HighestDdrCount;

            // For example, 64 accessible channels and a highest count of 20 give 44. A highest
            // count of 70 gives 0 instead of the wrap-around that unsigned subtraction would
            // produce.
            MaximumVtls = maximumAccessibleTdmChannels > highestDdrCount
                              ? (uint) maximumAccessibleTdmChannels - highestDdrCount
                              : 0;
        }
    }
}

/*
 * Tracks a channel count for the regularities that a rehearsal path specifier had when this object
 * was built. For each displayed regular of each regularity, the count finds the first sub-domain
 * whose name contains "Record" under that regular's nested address and adds that domain's
 * sub-domains. When the specifier reports that displayed regulars have changed, the count is
 * recomputed in full and colorEnabled fires with the new value only if it differs. The regularity
 * is then queued on a Batcher that hands its batches to ReplacePage.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using PRIRORA.UtilsLib;

namespace RehearseMode
{
    internal sealed partial class SelectionEventArgsDriveConverter
    {
        private readonly ISpecifiesRehearsalPaths rehearsalPathsSpecifier;
        private readonly AssignerRegularity[] regularities;
        private readonly Batcher<AssignerRegularity> batcher;
        private int channelCount;
        internal SelectionEventArgsDriveConverter(ISpecifiesRehearsalPaths rehearsalPathsSpecifier)
        {
            PriroraAssert.Assert(rehearsalPathsSpecifier != null, "rehearsalPathsSpecifier is null.");

            this.rehearsalPathsSpecifier = rehearsalPathsSpecifier;

            // Copied to an array once, so regularities added to the specifier later are not
            // counted.
            regularities = rehearsalPathsSpecifier.Regularities.ToArray();

            batcher = new Batcher<AssignerRegularity>("PathMonitor", RehearsalEnvironment.Trace, ReplacePage, 1000);

            UpdateChannelCount();

            rehearsalPathsSpecifier.DisplayedRegularsChanged += OnDisplayedRegularsChanged;
        }

        private IEnumerable<AssignerRegularity> Regularities
        {
            get
            {
                return regularities;
            }
        }

        private int ChannelCount
        {
            get
            {
                return channelCount;
            }
            set
            {
                channelCount = value;
            }
        }

        private void UpdateChannelCount()
        {
            ChannelCount = Regularities.Aggregate(0, AddChannelCount);
        }

        private int CountChannels(AssignerRegularity regularity)
        {
            var subHost = rehearsalPathsSpecifier.GetSubHostMappedToRegularity(regularity);
            // For example, a regularity with regulars 2 and 5, where 2 has a Record domain with
            // three sub-domains and 5 has none, adds 3; the match on "Record" is case-sensitive.
            return rehearsalPathsSpecifier.GetDisplayedRegulars(regularity).Aggregate(0, (count, regular) =>
            {
                // The regular is narrowed to ushort to form the nested address under the sub-host.
                var address = subHost.Address.CreateNested((ushort)regular,
                    RoutingAssignerArgs.IoStyle.NotSpecified);
                var domain = NetManager.Instance.Domains.GetSubDomains(address, RoutingAssignerArgs.IoStyle.NotSpecified, Signals.None).FirstOrDefault(d => d.Name.Contains("Record"));
                if (domain == null)
                {
                    return count;
                }
                return count + NetManager.Instance.Domains.GetSubDomains(domain.Address, RoutingAssignerArgs.IoStyle.NotSpecified, Signals.None).Count();
            });
        }

        private void OnDisplayedRegularsChanged(object sender, RegularityEventArgs e)
        {
            var item = e.Regularity;
            RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0,
                "Displayed regulars of {0} have changed.", item);

            // The old value is kept so the event fires only on a real change; the batcher is fed
            // in either case.
            var previousCount = ChannelCount;
            UpdateChannelCount();
            if (previousCount != ChannelCount)
            {
                RaiseChannelCountChanged();
            }
            batcher.AddData(item);
        }

        public event EventHandler<RegularitiesEventArgs> activeNames;
        private void RaiseRegularitiesChanged(RegularitiesEventArgs e)
        {
            var handler = activeNames;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler<IntValueEventArgs> colorEnabled;
        private void RaiseChannelCountChanged()
        {
            var handler = colorEnabled;
            if (handler != null)
            {
                handler(this, new IntValueEventArgs(ChannelCount));
            }
        }

        private int AddChannelCount(int total, AssignerRegularity regularity)
        {
            return total + CountChannels(regularity);
        }
    }
}

/*
 * Counts recording channels across a fixed snapshot of regularities and reports changes. The total
 * is the sum, over each displayed regular of each regularity, of the sub-domains under its first
 * domain whose name contains "Record". When a regularity's displayed regulars change, the count is
 * recomputed and dataInitialized fires if the total differs. The regularity is always queued in a
 * batcher that hands batches to EnableTeltanex.
 */
namespace RehearseMode
{
    using System;
    using System.Collections.Generic;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.RehearseMode;
    using PRIRORA.UtilsLib;

    sealed partial class ResourceManagerActivityService
    {
        readonly ISpecifiesRehearsalPaths pathsSpecifier;

        readonly AssignerRegularity[] regularities;

        readonly Batcher<AssignerRegularity> regularityBatcher;

        int channelCount;

        internal ResourceManagerActivityService(ISpecifiesRehearsalPaths pathsSpecifier)
        {
            this.pathsSpecifier = pathsSpecifier;
            // Snapshot taken once; regularities that the specifier gains later are never counted.
            this.regularities = pathsSpecifier.Regularities.ToArray();

            this.regularityBatcher = new Batcher<AssignerRegularity>(
                "PathMonitor", 
                RehearsalEnvironment.Trace, EnableTeltanex, 1000);

            // Computed before subscribing, so the first change event compares against a real
            // baseline.
            UpdateChannelCount();

            pathsSpecifier.DisplayedRegularsChanged += OnDisplayedRegularsChanged;
        }

        IEnumerable<AssignerRegularity> Regularities
        {
            get
            {
                return this.regularities;
            }
        }

        int ChannelCount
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

        void UpdateChannelCount()
        {
            ChannelCount = Regularities.Aggregate(0, AddChannels);
        }

        /// <summary>
        /// Builds each displayed regular's nested address under the regularity's sub-host, finds
        /// its first "Record" sub-domain and adds that domain's sub-domain count. A regular with no
        /// such domain adds 0, e.g. counts 3 and none give 3.
        /// </summary>
        int CountChannels(AssignerRegularity regularity)
        {
            var domainsManager = RehearsalEnvironment.DeployDockingPane;

            var subHost = this.pathsSpecifier.GetSubHostMappedToRegularity(regularity);

            return this.pathsSpecifier.GetDisplayedRegulars(regularity).Aggregate(0, (total, regular) =>
            {
                var recordDomain = domainsManager.GetSubDomains(subHost.Address.CreateNested((ushort)regular, RoutingAssignerArgs.IoStyle.Unbuffered), RoutingAssignerArgs.IoStyle.Unbuffered, Signals.None)
                                                              .FirstOrDefault(r => r.Name.Contains("Record"));
                
                return recordDomain == null ? total : total + domainsManager.GetSubDomains(recordDomain.Address, RoutingAssignerArgs.IoStyle.Unbuffered, Signals.None).Count();
            });
        }

        void OnDisplayedRegularsChanged(object sender, RegularityEventArgs args)
        {
            var e = args.Regularity;

            RehearsalEnvironment.Trace.TraceEvent(
                TraceEventType.Information, 
                0, 
                "Displayed regulars of {0} have changed.", 
                e);

            // Saved so the event fires only when the recount differs.
            var previousCount = ChannelCount;

            UpdateChannelCount();

            if (previousCount != ChannelCount)
            {
                RaiseChannelCountChanged();
            }

            // Queued even when the count did not change.
            regularityBatcher.AddData(e);
        }

        public event EventHandler<RegularitiesEventArgs> managerList;

        void RaiseRegularitiesChanged(RegularitiesEventArgs args)
        {
            var e = managerList;

            if (e != null)
            {
                e(this, args);
            }
        }

        public event EventHandler<IntValueEventArgs> dataInitialized;

        void RaiseChannelCountChanged()
        {
            var e = dataInitialized;

            if (e != null)
            {
                e(this, new IntValueEventArgs(ChannelCount));
            }
        }

        /// <summary>
        /// Fold step for Aggregate, e.g. a running total of 3 plus 2 channels gives 5.
        /// </summary>
        int AddChannels(int total, AssignerRegularity regularity)
        {
            return total + CountChannels(regularity);
        }
    }
}

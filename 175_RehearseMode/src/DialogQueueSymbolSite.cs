/*
 * Keeps a running total, over every regularity the client specifies, of how many sub-domains lie
 * under the first domain whose name contains "Record" for each of that regularity's displayed
 * regulars. The constructor copies the client's regularities, computes the total once, and then
 * subscribes to DisplayedRegularsChanged. Each change recomputes the whole total, raises firstPath
 * only if the total changed, and then queues the changed regularity in batchRegularity.
 * Regularities the client gains after construction are never counted, because only the copied
 * array is summed.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace RehearseMode
{
    /// <summary>
    /// Computes the number of relevant rehearsal path sub-hosts on a client
    /// </summary>
    internal sealed partial class DialogQueueSymbolSite
    {
        #region Private fields
        private readonly PRIRORA.RehearseMode.ISpecifiesRehearsalPaths client;

        /// <summary>
        /// Copy of client.Regularities taken in the constructor; ChangeCommand always sums over
        /// this array, never over the client's live list.
        /// </summary>
        private readonly AssignerRegularity[] regularities;

        private readonly Batcher<AssignerRegularity> batchRegularity;

        /// <summary>
        /// Last computed total, read and written only through ChannelCount.
        /// </summary>
        private int regularityCount;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="client"></param>
        internal DialogQueueSymbolSite(PRIRORA.RehearseMode.ISpecifiesRehearsalPaths client)
        {
            this.client = client;

            regularities = client.Regularities.ToArray();

            batchRegularity = new Batcher<AssignerRegularity>("PathMonitor", PRIRORA.RehearseMode.RehearsalEnvironment.Trace, ConnectPane, 1 * 1000);

            // The initial total is computed without raising firstPath, because ReduceAction is
            // only called from the change handler.
            ChangeCommand();

            // Subscribed last, so the handler cannot run before the regularity copy, the batcher
            // and the initial total exist.
            client.DisplayedRegularsChanged += IncreaseSolution;
        }
        #endregion

        #region Public events
        /// <summary>
        /// Notifies subscribers of regularities
        /// </summary>
        public event EventHandler<PRIRORA.RehearseMode.RegularitiesEventArgs> valuesPosition;
        #endregion

        #region Private properties
        private System.Collections.Generic.IEnumerable<AssignerRegularity> ConnectNode { get { return regularities; } }
        #endregion

        #region Private properties
        private int ChannelCount
        {
            get { return regularityCount; }
            set
            {
                regularityCount = value;
            }
        }
        #endregion

        #region Private methods
        private void ChangeCommand()
        {
            // Folds UncheckAssembly over each regularity, starting from 0; for example, two
            // regularities yielding 3 and 0 give a ChannelCount of 3.
            ChannelCount = ConnectNode.Aggregate(0, UnregisterXmlFile);
        }

        private int UncheckAssembly(AssignerRegularity regularity)
        {
            var domainsManager = PRIRORA.RehearseMode.RehearsalEnvironment.ChangeCommand;
            var p = client.GetSubHostMappedToRegularity(regularity);
            // For each displayed regular i, nests i (cast to ushort) under the sub-host address
            // and adds the sub-domain count of the first "Record" domain found there; for example,
            // regulars 1 and 2, where only 2 has such a domain with 4 sub-domains, return 4.
            return client.GetDisplayedRegulars(regularity).Aggregate(0, (count, i) => {
                var channel = p.Address.CreateNested((ushort)i, default(RoutingAssignerArgs.IoStyle));
                var domain = domainsManager.GetSubDomains(channel, default(RoutingAssignerArgs.IoStyle), default(Signals)).FirstOrDefault(x => x.Name.Contains("Record"));
                // A regular with no "Record" domain adds nothing to the count.
                if (domain == null) return count;
                var subDomains = domainsManager.GetSubDomains(domain.Address, default(RoutingAssignerArgs.IoStyle), default(Signals));
                return count + subDomains.Count();
            });
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Handler for DisplayedRegularsChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IncreaseSolution(object sender, PRIRORA.RehearseMode.RegularityEventArgs e)
        {
            var regularity = e.Regularity;

            PRIRORA.RehearseMode.RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0, "Displayed regulars of {0} have changed.", regularity);

            // The whole total is recomputed rather than only the changed regularity, and comparing
            // it with the previous value stops firstPath from firing when the sum is unchanged.
            var previousCount = ChannelCount;
            ChangeCommand();
            if (previousCount != ChannelCount)
                ReduceAction();

            // The regularity is queued whether or not the total changed.
            batchRegularity.AddData(regularity);
        }

        private void ProcessDrive(PRIRORA.RehearseMode.RegularitiesEventArgs e)
        {
            valuesPosition?.Invoke(this, e);
        }
        /// <summary>
        /// Raised when the channel count changes
        /// </summary>
        public event EventHandler<IntValueEventArgs> firstPath;

        private void ReduceAction()
        {
            firstPath?.Invoke(this, new IntValueEventArgs(ChannelCount));
        }

        private int UnregisterXmlFile(int value, AssignerRegularity regularity)
        {
            return value + UncheckAssembly(regularity);
        }
        #endregion
    }
}

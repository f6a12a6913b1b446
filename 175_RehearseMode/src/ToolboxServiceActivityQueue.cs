namespace RehearseMode
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RehearseMode;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Bridges the assigner and property model in RehearseMode.
    /// </summary>
    internal sealed partial class ToolboxServiceActivityQueue
    {
        /// <summary>
        /// The data format the rehearsal path model this instance uses to query state.
        /// </summary>
        private readonly ISpecifiesRehearsalPaths queryHeader;

        /// <summary>
        /// The collection of regulars in the model.
        /// </summary>
        private readonly AssignerRegularity[] currentKeywords;

        /// <summary>
        /// Batches and notifies changes to collection of regulars.
        /// </summary>
        private readonly Batcher<AssignerRegularity> firstUserData;

        /// <summary>
        /// The added channels count.
        /// </summary>
        private int timerMap;

        /// <summary>
        /// Initializes a new instance of ToolboxServiceActivityQueue.
        /// </summary>
        /// <param name="rehearsalPathsSpecifier">
        /// The model. Not null.
        /// </param>
        internal ToolboxServiceActivityQueue(ISpecifiesRehearsalPaths rehearsalPathsSpecifier)
        {
            PriroraAssert.Assert(rehearsalPathsSpecifier != null, "rehearsalPathsSpecifier is null.");
            queryHeader = rehearsalPathsSpecifier;
            // The regularities are snapshotted here; channel counts only ever cover this initial
            // set.
            currentKeywords = rehearsalPathsSpecifier.Regularities.ToArray();
            firstUserData = new Batcher<AssignerRegularity>("PathMonitor", RehearsalEnvironment.Trace, ClearView, 1000);
            DeleteStub();
            rehearsalPathsSpecifier.DisplayedRegularsChanged += IncreasePlugin;
        }

        /// <summary>
        /// Gets the collection of all regulars.
        /// </summary>
        private IEnumerable<AssignerRegularity> ChangeVector => currentKeywords;

        /// <summary>
        /// Gets/sets the count of active channels.
        /// </summary>
        private int ChannelCount
        {
            get { return timerMap; }
            set { timerMap = value; }
        }

        /// <summary>
        /// Updates the count of channels that exist in the model for all regulars.
        /// </summary>
        private void DeleteStub()
        {
            // The total is recomputed over all regularities on every change, not only for the one
            // that changed.
            ChannelCount = ChangeVector.Aggregate(0, AllocateImage);
        }

        /// <summary>
        /// Obtains the count of channels that exist in the model for the specified regular.
        /// </summary>
        /// <param name="regularity">
        /// The regular. Not null.
        /// </param>
        /// <returns>
        /// The count of channels that exist in the model for the specified regular.
        /// </returns>
        private int ClosePartition(AssignerRegularity regularity)
        {
            var addr = queryHeader.GetSubHostMappedToRegularity(regularity).Address;
            return queryHeader.GetDisplayedRegulars(regularity).Aggregate(0, (acc, i) =>
            {
                // Each displayed regular i is turned into a nested address under the sub-host; i
                // is narrowed to ushort.
                Address nested = addr.CreateNested((ushort)i, default(RoutingAssignerArgs.IoStyle));
                // Only the first sub-domain whose name contains "Record" is counted; a regular
                // without one adds nothing.
                var recordDomain = NetManager.Instance.Domains.GetSubDomains(nested, default(RoutingAssignerArgs.IoStyle), default(Signals)).FirstOrDefault(d => d.Name.Contains("Record"));
                if (recordDomain == null)
                {
                    return acc;
                }
                // The regular's count is the number of sub-domains under its record domain; for
                // example two regulars with 3 and 5 record sub-domains give a total of 8.
                return acc + NetManager.Instance.Domains.GetSubDomains(recordDomain.Address, default(RoutingAssignerArgs.IoStyle), default(Signals)).Count();
            });
        }

        /// <summary>
        /// Handles a change to displayed regulars.
        /// </summary>
        /// <param name="sender">
        /// The model that raised the event.
        /// </param>
        /// <param name="e">
        /// Not null.
        /// </param>
        private void IncreasePlugin(object sender, RegularityEventArgs e)
        {
            AssignerRegularity r = e.Regularity;
            RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0, "Displayed regulars of {0} have changed.", r);
            // The old count is kept so the count event is raised only when the total actually
            // changes.
            int oldChannelCount = ChannelCount;
            DeleteStub();
            // Raise event to notify 
            if (oldChannelCount != ChannelCount)
            {
                CloneView();
            }
            // The regularity is batched whatever the count did, so the batched handler sees every
            // change even when the count is unchanged.
            firstUserData.AddData(r);
        }

        #region WCF-bound events

        /// <summary>
        /// Provides notifications about changes to collection of regulars.
        /// </summary>
        public event EventHandler<RegularitiesEventArgs> nodeLength;

        /// <summary>
        /// Handles the notifications about changes to collection of regulars.
        /// </summary>
        /// <param name="args">
        /// Data about the regulars with changes.
        /// </param>
        private void ClearStore(RegularitiesEventArgs args)
        {
            // Copying the delegate to a local avoids a race with the last subscriber leaving
            // between the null check and the call.
            EventHandler<RegularitiesEventArgs> changed = nodeLength;
            if (changed != null) changed(this, args);
        }

        /// <summary>
        /// Provides notifications about changes to channels count.
        /// </summary>
        public event EventHandler<IntValueEventArgs> nextReason;

        /// <summary>
        /// Handles the notifications about changes to channels count.
        /// </summary>
        private void CloneView()
        {
            EventHandler<IntValueEventArgs> changed = nextReason;
            if (changed != null) changed(this, new IntValueEventArgs(ChannelCount));
        }

        /// <summary>
        /// Adds the count of channels in the model for the specified regular to a running total.
        /// </summary>
        /// <param name="count">
        /// The running channels count.
        /// </param>
        /// <param name="regularity">
        /// The regular. Not null.
        /// </param>
        /// <returns>
        /// The running total obtained by adding the input channels count and the count of channels of the regular.
        /// </returns>
        private int AllocateImage(int count, AssignerRegularity regularity)
        {
            return count + ClosePartition(regularity);
        }

        #endregion
    }
}

/*
 * Keeps a running total of recording channels across a fixed snapshot of the specifier's
 * regularities and reacts when the displayed regulars of one regularity change. The constructor
 * copies the regularities and computes the first total before it subscribes to
 * DisplayedRegularsChanged, so the handler always has a baseline to compare against. On each
 * change the whole total is recomputed. childContainer is raised with the new value only if the
 * total differs, and the changed regularity is then queued in a Batcher whose callback is
 * CloseAspect.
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
    /// <summary>
    /// Counts the recording channels of the displayed regulars
    /// and reports changes of the displayed regulars in batches.
    /// </summary>
    internal sealed partial class CommandOptionsConditionInfo
    {
        private readonly ISpecifiesRehearsalPaths activeManager;
        private readonly AssignerRegularity[] wrapperSet;

        private readonly Batcher<AssignerRegularity> outputDisposed;

        private int optionsCollection;


        internal CommandOptionsConditionInfo(ISpecifiesRehearsalPaths specifier)
        {
            this.activeManager = specifier;
            // ToArray copies the set once, so regularities added to the specifier later are never
            // counted.
            this.wrapperSet = specifier.Regularities.ToArray();

            this.outputDisposed = new Batcher<AssignerRegularity>(
                "PathMonitor", RehearsalEnvironment.Trace, this.CloseAspect, 1000);
            this.CheckSelection();
            specifier.DisplayedRegularsChanged += this.AddMenu;
        }


        private IEnumerable<AssignerRegularity> NavigateLine
        {
            get { return this.wrapperSet;  }
        }

        private int ChannelCount
        {
            get { return this.optionsCollection; }
            set { this.optionsCollection = value; }
        }

        #region ( Channel count )

        private void CheckSelection()
        {
            // Sums ListPane over every regularity through ClosePage, starting from zero, so an
            // empty snapshot gives a count of 0.
            this.ChannelCount = this.NavigateLine.Aggregate(     0, ClosePage);
        }

        /// <summary>
        /// Counts one regularity's channels. For each displayed regular index i, it nests i under
        /// the sub-host's address, takes the first sub-domain whose name contains "Record", and
        /// adds that domain's own sub-domain count. For example, displayed regulars 2 and 7, where
        /// 2 has a "Record" child with 4 sub-domains and 7 has none, give 4.
        /// </summary>
        private int ListPane(AssignerRegularity regularity)
        {
            var domains = RehearsalEnvironment.CheckSelection;
            var manager = this.activeManager.GetSubHostMappedToRegularity(regularity);

            return this.activeManager.GetDisplayedRegulars(regularity)
                       .Aggregate(0, (sum, i) =>
                                     {
                                         Address a = ((Domain)manager).Address.CreateNested((ushort) i, RoutingAssignerArgs.IoStyle.All);
                                         Domain d8 =
                                             domains.GetSubDomains(
                                                 a, RoutingAssignerArgs.IoStyle.All, Signals.SendOrReturnWholeSetRequests).FirstOrDefault(
                                                     d1 => d1.Name.Contains("Record"));

                                         if (d8 == null)
                                             return sum;

                                         return sum +
                                                domains.GetSubDomains(
                                     d8.Address, RoutingAssignerArgs.IoStyle.All, Signals.SendOrReturnWholeSetRequests).Count();
                                     });
        }



        private void AddMenu(object sender, RegularityEventArgs e)
        {
            AssignerRegularity s = e.Regularity;
            RehearsalEnvironment.Trace.TraceEvent(
                TraceEventType.Information, 0, "Displayed regulars of {0} have changed.", s);
            int i = this.ChannelCount;
            this.CheckSelection();

            // Comparing against the value saved before recomputing keeps childContainer silent
            // when a change leaves the total the same.
            if (i != this.ChannelCount)
                this.ListBuilder();

            this.outputDisposed.AddData(s);
        }

        #region ( Events )
        public event EventHandler<RegularitiesEventArgs> windowHeader;


        private void GenerateContext(RegularitiesEventArgs args)
        {
            // Copying the delegate to a local first means an unsubscribe on another thread between
            // the null check and the call cannot cause a NullReferenceException.
            EventHandler<RegularitiesEventArgs> handler = this.windowHeader;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        public event EventHandler<IntValueEventArgs> childContainer;

        private void ListBuilder()
        {
            EventHandler<IntValueEventArgs> recorderNumberChanged = this.childContainer;
            if (recorderNumberChanged != null)
            {
                recorderNumberChanged(this, new IntValueEventArgs(this.ChannelCount));
            }
        }

        #endregion

        #endregion

        private int ClosePage(int total, AssignerRegularity regularity)
        {
            return total + this.ListPane(regularity);
        }
    }
}

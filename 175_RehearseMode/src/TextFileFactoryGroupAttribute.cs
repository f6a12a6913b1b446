/*
 * Tracks the total number of record inputs behind a rehearsal paths specifier's regularities and
 * reports when it changes. The regularities are fixed at construction, and the total sums, for
 * each displayed regular of each regularity, the sub-domains of the first domain named with
 * "Record" under its input address. When the specifier reports changed displayed regulars, the
 * whole total is recomputed, namesHeader fires only if it moved, and the regularity is queued in a
 * batcher that hands batches to ShowAssembly.
 */
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor.Domains;

namespace RehearseMode
{
    internal sealed partial class TextFileFactoryGroupAttribute
    {
        private readonly ISpecifiesRehearsalPaths pathsSpecifier;
        private readonly AssignerRegularity[] regularities;
        private readonly Batcher<AssignerRegularity> batcher;
        private int channelCount;

        internal TextFileFactoryGroupAttribute(ISpecifiesRehearsalPaths pathsSpecifier)
        {
            this.pathsSpecifier = pathsSpecifier;
            // Copied once, so regularities the specifier gains later are not counted.
            this.regularities = pathsSpecifier.Regularities.ToArray();

            this.batcher = new Batcher<AssignerRegularity>
                               ("PathMonitor",
                                RehearsalEnvironment.Trace,
                                ShowAssembly,
                                maxSize: 1000);

            // Sets the starting total that the first change event is compared against.
            UpdateChannelCount();

            pathsSpecifier.DisplayedRegularsChanged += OnDisplayedRegularsChanged;
        }

        private System.Collections.Generic.IEnumerable<AssignerRegularity> Regularities
        {
            get { return this.regularities; }
        }

        private int ChannelCount
        {
            get
            {
                return this.channelCount;
            }
            set
            {
                this.channelCount = value;
            }
        }

        private void UpdateChannelCount()
        {
            ChannelCount = Regularities.Aggregate(0, AddRecordInputs);
        }

        private int CountRecordInputs(AssignerRegularity regularity)
        {
            var domains = RehearsalEnvironment.AllocateXmlFile;
            var sub = this.pathsSpecifier.GetSubHostMappedToRegularity(regularity);

            return this.pathsSpecifier.GetDisplayedRegulars(regularity).Aggregate(
                0,
                (resultSoFar, displayedRegular) =>
                {
                    ushort ssdIndex = (ushort)displayedRegular;
                    // The displayed regular is narrowed to ushort and used as the nested index
                    // under the sub-host address, with IoSignal style.
                    Address inputAddress = sub.Address.CreateNested(ssdIndex, RoutingAssignerArgs.IoStyle.IoSignal);
                    // Only the first sub-domain whose name contains "Record" (case-sensitive) is
                    // used; without one this regular adds nothing.
                    Domain recordInput = domains.GetSubDomains(inputAddress)
                                                .FirstOrDefault(s => s.Name.Contains("Record"));

                    // Example: two displayed regulars, one whose Record domain has 4 sub-domains
                    // and one without, give 4 for this regularity.
                    return recordInput != null
                        ? resultSoFar + domains.GetSubDomains(recordInput.Address).Count()
                        : resultSoFar;
                });
        }

        private void OnDisplayedRegularsChanged(object sender, RegularityEventArgs e)
        {
            AssignerRegularity addressRegular = e.Regularity;
            RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0, @"Displayed regulars of {0} have changed.", addressRegular);

            int oldChannelCount = ChannelCount;

            // Recomputes every regularity, not only the changed one, so the total stays a full
            // sum.
            UpdateChannelCount();

            if (oldChannelCount != ChannelCount)
            {
                OnRecordInputsUpdated();
            }

            // Queued whether or not the total changed.
            batcher.AddData(addressRegular);
        }

        /// <summary>
        /// Occurs when the associated sub-host is re-mapped to one or more regulars.
        /// </summary>
        public event EventHandler<RegularitiesEventArgs> lockList;

        private void OrderDialog(RegularitiesEventArgs e)
        {
            lockList?.Invoke(this, e);
        }

        /// <summary>
        /// Occurs when the number of record inputs changes.
        /// </summary>
        public event EventHandler<IntValueEventArgs> namesHeader;

        private void OnRecordInputsUpdated()
        {
            namesHeader?.Invoke(this, new IntValueEventArgs(ChannelCount));
        }

        private int AddRecordInputs(int total, AssignerRegularity regularity)
        {
            return total + CountRecordInputs(regularity);
        }
    }
}

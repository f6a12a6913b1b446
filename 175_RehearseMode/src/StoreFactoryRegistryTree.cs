/*
 * Tracks a channel count for the regularities an editor held when this object was built, and
 * reports when that count changes. The constructor snapshots editor.QuoteOptions, creates a
 * DockingPaneHelperStubLoader and computes the count. Only then does it subscribe to
 * editor.parentVersion, so the first event compares against a real baseline. On each such event
 * SplitStore recomputes the total and raises userDataID with the new value only if it differs. It
 * always passes the regularity on to the loader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
namespace RehearseMode
{
    internal sealed partial class StoreFactoryRegistryTree
    {
        public event EventHandler<SelectionManagerRegistryTree> childUrl;
        public event EventHandler<IntValueEventArgs> userDataID;

        private readonly TemplateEditorRegistryTree urlList;
        /// <summary>
        /// Fixed at construction, so regularities the editor gains later are not counted.
        /// </summary>
        private readonly AssignerRegularity[] cancelInitialized;
        private readonly DockingPaneHelperStubLoader<AssignerRegularity> parentVersion;

        private IEnumerable<AssignerRegularity> LoadControl
        {
            get
            {
                return cancelInitialized;
            }
        }

        private int ChannelCount { get; set; }

        internal StoreFactoryRegistryTree(TemplateEditorRegistryTree editor)
        {
            urlList = editor;
            cancelInitialized = editor.QuoteOptions
                .ToArray();

            parentVersion
                = new DockingPaneHelperStubLoader<AssignerRegularity>
                    ("PathMonitor", EditorSetRegistryTree.cancelInitialized, DisconnectDialog, 1000);

            QuoteOptions();

            editor.parentVersion += SplitStore;
        }

        /// <summary>
        /// Sums NavigateSolution over every regularity starting from zero, so an empty snapshot
        /// gives 0.
        /// </summary>
        private void QuoteOptions()
            =>
                ChannelCount = LoadControl.Aggregate(0, QuoteSymbol);

        int QuoteSymbol(int total, AssignerRegularity regularity)
            =>
                total + NavigateSolution(regularity);

        /// <summary>
        /// For each channel of the regularity, finds the first sub-domain whose name contains
        /// "Record" (case-sensitive) and adds that record's own sub-domain count; channels without
        /// one add nothing. For example, one channel whose record has 3 sub-domains plus one
        /// channel with no record gives 3.
        /// </summary>
        int NavigateSolution(AssignerRegularity regularity)
        {
            DomainsManager domains = EditorSetRegistryTree.SplitStore;
            SubHost host = this.urlList.InsertPane(regularity);

            return this.urlList.LoadControl(regularity).Aggregate(
                0,
                delegate (int total, int channel)
                {
                    // The cast to ushort keeps only the low 16 bits of the channel number.
                    var channelAddress = host.Address.CreateNested((ushort)channel, default(RoutingAssignerArgs.IoStyle));
                    var subDomains = domains.GetSubDomains(channelAddress, default(RoutingAssignerArgs.IoStyle), default(Signals));
                    var record = subDomains.FirstOrDefault(domain => domain.Name.Contains("Record"));

                    if (record is null)
                    {
                        return total;
                    }

                    return total + domains.GetSubDomains(record.Address, default(RoutingAssignerArgs.IoStyle), default(Signals))
                        .Count();
                }
            );
        }

        private void SplitStore(object sender, OutlineResolverRegistryTree e)
        {
            AssignerRegularity regularity = e.TestStream;

            EditorSetRegistryTree.cancelInitialized.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Displayed regulars of {0} have changed.", regularity);

            int previousCount = ChannelCount;
            QuoteOptions();
            int currentCount = ChannelCount;
            if (previousCount != currentCount)
            {
                LoadWindow();
            }

            // Runs even when the count is unchanged.
            parentVersion.LoadWindow(regularity);
        }

        void SortForm(SelectionManagerRegistryTree e) =>
            childUrl?.Invoke(this, e);

        void LoadWindow() =>
            userDataID?.Invoke(this, new IntValueEventArgs(ChannelCount));
    }
}

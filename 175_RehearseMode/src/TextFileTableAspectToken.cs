namespace RehearseMode
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    using Utils;

    /// <summary>A TABLE token.</summary>
    internal sealed partial class TextFileTableAspectToken
    {
        /// <summary>The path monitor.</summary>
        private readonly MenuLoaderAspectToken<AssignerRegularity> sessionCache;

        /// <summary>The source.</summary>
        private readonly TemplateContextAspectToken queryID;

        /// <summary>The regulars.</summary>
        private readonly AssignerRegularity[] activeFont;

        /// <summary>Initializes a new instance of the TextFileTableAspectToken class.</summary>
        /// <param name="queryID">The query ID.</param>
        internal TextFileTableAspectToken(TemplateContextAspectToken queryID)
        {
            this.queryID = queryID;
            // The regulars are copied once at construction, so the channel count always covers
            // this fixed set.
            activeFont = queryID.ReduceSelection.ToArray();
            // Changed regulars are batched under the name "PathMonitor" and handed to ShowDevice;
            // 1000 is passed as the last argument.
            sessionCache = new MenuLoaderAspectToken<AssignerRegularity>("PathMonitor", EmulatorListAspectToken.activeFont, ShowDevice, 1000);

            ExitXmlFile();

            queryID.activeFont += UncheckRegistry;
        }

        /// <summary>Gets the displayed regulars.</summary>
        /// <value>The displayed regulars.</value>
        private IEnumerable<AssignerRegularity> UncheckAction
        {
            get { return activeFont; }
        }

        /// <summary>Gets the channel count.</summary>
        /// <value>The channel count.</value>
        public int ChannelCount { get; private set; }

        /// <summary>Recalculates the channel count.</summary>
        private void ExitXmlFile()
        {
            // The count is the sum over all regulars; for example, two regulars with 3 and 5
            // record channels give a ChannelCount of 8.
            ChannelCount = UncheckAction.Aggregate(0, SortVector);
        }

        /// <summary>Gets the number of record channels of a regular.</summary>
        /// <param name="queryID">The query ID.</param>
        /// <returns>The record channel count.</returns>
        private int SearchComponent(AssignerRegularity queryID)
        {
            var f = new
                        {
                            queryID = EmulatorListAspectToken.SearchComponent,

                            f1 = this.queryID.PublishClient(queryID)
                        };

            // For each channel of the regular, the first sub-domain whose name contains "Record"
            // is found, and its own sub-domains are counted as record channels.
            return this.queryID.BatchBuildTemplate(queryID).Aggregate(0, (e, e1) =>
            {
                // The match is a case-sensitive substring, and only the first matching sub-domain
                // is used.
                var record = f.queryID.GetSubDomains(f.f1.Address.CreateNested((ushort)e1, default(PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle)), default(PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle), default(Signals)).FirstOrDefault(e2 => e2.Name.Contains("Record"));

                // A channel with no Record sub-domain adds nothing to the total.
                return record == null ? e : e + f.queryID.GetSubDomains(record.Address, default(PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle), default(Signals)).Count();
            });
        }

        /// <summary>Handles a change of the displayed regulars.</summary>
        /// <param name="queryID">The query ID.</param>
        /// <param name="activeFont">The active font.</param>
        private void UncheckRegistry(object queryID, DiskListAspectToken activeFont)
        {
            var path = activeFont.AttachFile;

            EmulatorListAspectToken.activeFont.TraceEvent(TraceEventType.Information, 0, "Displayed regulars of {0} have changed.", path);

            // The old count is saved so that listeners are told only when the total actually
            // changes.
            var ch = ChannelCount;

            ExitXmlFile();

            if (ch != ChannelCount)
            {
                ReplaceToolbar();
            }

            // The regular is queued for the path monitor even when the count did not change.
            sessionCache.SaveStub(path);
        }

        /// <summary>Event queue for all listeners interested in RegularChanged events. </summary>
        public event EventHandler<AssistantProviderAspectToken> uriHandle;

        /// <summary>Invokes the URI handle.</summary>
        /// <param name="queryID">The query ID.</param>
        private void SaveStub(AssistantProviderAspectToken queryID)
        {
            // The delegate is copied to a local before the null check, so a concurrent unsubscribe
            // cannot make the call fail.
            var eh = uriHandle;

            if (eh != null)
            {
                eh(this, queryID);
            }
        }

        /// <summary>Event queue for all listeners interested in RegularCountChanged events. </summary>
        public event EventHandler<IntValueEventArgs> pathCache;

        /// <summary>Replace toolbar.</summary>
        private void ReplaceToolbar()
        {
            var eh = pathCache;

            if (eh != null)
            {
                eh(this, new IntValueEventArgs(ChannelCount));
            }
        }

        /// <summary>Sort vector.</summary>
        /// <param name="queryID">The query ID.</param>
        /// <param name="activeFont">The active font.</param>
        /// <returns>An int.</returns>
        private int SortVector(int queryID, AssignerRegularity activeFont)
        {
            return queryID + SearchComponent(activeFont);
        }
    }
}

/*
 * Renames cached routing query results when a batch of name-change events arrives, then passes the
 * renamed results on to the session. The base class's TestDevice keeps only the
 * NameChangedEventArgs<Address> items from a mixed event sequence and calls JoinContext only when
 * at least one is left. JoinContext looks up each event's Id in the session's active result set
 * and overwrites DisplayName on every match. It then hands all matches to Session.DisconnectForm
 * with that set's UnregisterGroup.
 */
namespace RoutingEngine.ClientServices
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;

    /// <summary>
    /// Implements batch processing for a <see cref="NameChangedEventArgs{T}"/> array.
    /// </summary>
    internal sealed class NetworkConverterServerLayout : LineServiceServerLayout<NameChangedEventArgs<Address>>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkConverterServerLayout"/> class.
        /// </summary>
        /// <param name="session">
        /// The <see cref="AddinTokenServerLayout"/> that the processed events are applied to.
        /// </param>
        public NetworkConverterServerLayout(AddinTokenServerLayout session)
            : base(session)
        {
        }

        /// <inheritdoc />
        protected override void JoinContext(NameChangedEventArgs<Address>[] events)
        {
            // The Start record pairs with the Stop record in the finally block, so every batch is
            // bracketed in the trace even on early return or exception.
            this.syncObjectList.TraceEvent(
                TraceEventType.Start, 
                0, 
                "DomainNameChangeBatchProcessor.Process(count: {0})", 
                events.Length);
            try
            {
                ActivityServiceServerLayout activeResults = this.Session.AttachImage;
                // Without an active result set there is nothing to rename; the return still runs
                // the finally block.
                if (activeResults == null)
                {
                    return;
                }

                var refreshed = new List<RoutingQueryResult>();
                foreach (var change in events)
                {
                    // ToArray materializes the lookup so it can be counted, looped and added
                    // below; an Id with no cached result gives an empty array.
                    RoutingQueryResult[] matches = activeResults.AttachCommand(change.Id).ToArray();
                    if (matches.Length > 0)
                    {
                        foreach (RoutingQueryResult result in matches)
                        {
                            result.DisplayName = change.NewName;
                        }
                    }

                    // Adding an empty array changes nothing, so the length check above only gates
                    // the rename loop.
                    refreshed.AddRange(matches);
                }

                this.syncObjectList.TraceEvent(
                    TraceEventType.Information, 
                    0, 
                    "DomainNameChangeBatchProcessor.Process(count: {0}) refreshed {1}", 
                    events.Length, 
                    refreshed.Count);
                // Nothing is sent when no event in the batch matched a cached result.
                if (refreshed.Count > 0)
                {
                    this.Session.DisconnectForm(refreshed, activeResults.UnregisterGroup);
                }
            }
            finally
            {
                this.syncObjectList.TraceEvent(
                    TraceEventType.Stop, 
                    0, 
                    "DomainNameChangeBatchProcessor.Process(count: {0})", 
                    events.Length);
            }
        }
    }
}

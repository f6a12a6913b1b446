/*
 * Updates the online flag of cached routing query results from a batch of network status events,
 * then passes the changed results on to the session. The base class's TestDevice keeps only the
 * NetworkStatusEventArgs<Address> items and calls JoinContext only when at least one is left. For
 * each event, JoinContext looks up the event's Id in the session's active result set and sets
 * IsOnline on every match. It then hands all matches to Session.DisconnectForm with that set's
 * UnregisterGroup.
 */
namespace RoutingEngine.ClientServices
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;

    /// <summary>
    /// Implements batch processing for a <see cref="NetworkStatusEventArgs{T}"/> array.
    /// </summary>
    internal sealed class PageAttributeServerLayout : LineServiceServerLayout<NetworkStatusEventArgs<Address>>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PageAttributeServerLayout"/> class.
        /// </summary>
        /// <param name="session">
        /// The <see cref="AddinTokenServerLayout"/> that the processed events are applied to.
        /// </param>
        public PageAttributeServerLayout(AddinTokenServerLayout session)
            : base(session)
        {
        }

        /// <inheritdoc />
        protected override void JoinContext(NetworkStatusEventArgs<Address>[] events)
        {
            // Paired with the Stop record in the finally block, so the batch is bracketed in the
            // trace on every exit path.
            this.syncObjectList.TraceEvent(
                TraceEventType.Start, 
                0, 
                "DomainNetworkStatusChangeBatchProcessor.Process(count: {0})", 
                events.Length);
            try
            {
                ActivityServiceServerLayout activeResults = this.Session.AttachImage;
                if (activeResults == null)
                {
                    // With no active result set there is nothing to update; the finally block
                    // still writes the Stop record.
                    return;
                }

                var refreshed = new List<RoutingQueryResult>();
                foreach (var change in events)
                {
                    // ToArray materializes the lookup for counting, looping and adding; an unknown
                    // Id yields an empty array.
                    RoutingQueryResult[] matches = activeResults.AttachCommand(change.Id).ToArray();
                    if (matches.Length > 0)
                    {
                        // Only NetworkStatus.Ok counts as online, so any other status marks the
                        // matches offline. The flag is worked out once per event, not once per
                        // match.
                        var isOnline = change.Status == NetworkStatus.Ok;
                        foreach (RoutingQueryResult result in matches)
                        {
                            result.IsOnline = isOnline;
                        }
                    }

                    // An empty match array adds nothing, so the length check above only skips the
                    // update loop.
                    refreshed.AddRange(matches);
                }

                this.syncObjectList.TraceEvent(
                    TraceEventType.Information, 
                    0, 
                    "DomainNetworkStatusChangeBatchProcessor.Process(count: {0}) refreshed {1}", 
                    events.Length, 
                    refreshed.Count);
                // A batch whose Ids match no cached result sends nothing.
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
                    "DomainNetworkStatusChangeBatchProcessor.Process(count: {0})", 
                    events.Length);
            }
        }
    }
}

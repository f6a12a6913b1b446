/*
 * Carries out auto-routing for one session. CheckClientAndFindStore splits each AutoRoute into
 * parallel subject and target arrays. Under the shared lock it checks the session flag and the
 * targets and takes the router, then makes the routes outside the lock with an AddressRouter. Any
 * failing results are grouped by Result type and sent to the client through Context.SendMessage as
 * well as traced.
 */
namespace RoutingEngine.ClientServices
{
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Routing.Remote.Querying;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.ClientServices;
    using PRIRORA.RoutingEngine.ClientServices.Routing;
    using PRIRORA.RoutingEngine.ClientServices.Subjects;
    using PRIRORA.Severity;

    /// <summary>
    /// Serivce context specific to auto-routing operations.
    /// </summary>
    internal sealed class NodeCollectionActivityQueue : PartitionScopeActivityQueue
    {
        #region Constants

        /// <summary>
        /// Prefix shared by validation and failure messages, as in "Failed to make route(s): no
        /// domains provided for routing".
        /// </summary>
        private const string FailedToMakeRoutesMessage = "Failed to make route(s)";

        #endregion Constants

        /// <summary>
        /// Initializes a new instance of the <see cref="NodeCollectionActivityQueue"/> class.
        /// </summary>
        internal NodeCollectionActivityQueue(ISessionContext context, int sessionId, SubjectsToDomainsMapper subjectsToDomainsMapper)
                  : base(context, sessionId, subjectsToDomainsMapper)
        {
        }

        /// <summary>
        /// Makes routes for the specified subjects and domains.
        /// </summary>
        /// <param name="autoRoutes">The subjects and domains.</param>
        /// <returns>Value indicating if the request was successful.</returns>
        public bool CheckClientAndFindStore(AutoRoute[] autoRoutes)
        {
            PRIRORA.RoutingEngine.Router router;

            // The two arrays are parallel: index i of subjects and of targets come from the same
            // AutoRoute, because Select keeps the input order.
            PRIRORA.SolraLor.Address[] subjects = autoRoutes.Select(autoRoute => autoRoute.Subject).ToArray();
            PRIRORA.SolraLor.Address[] targets = autoRoutes.Select(autoRoute => autoRoute.Target).ToArray();

            // Session state and the router are read under the lock; the routing itself runs after
            // the lock is released.
            lock (keywordsLengthAndfirstUserData)
            {
                // When the flag is false the call returns false without sending any message.
                if (!CloneDiskAndFindStore)
                {
                    return false;
                }

                // ValidateTargets sends its own message for null or empty targets, but returns
                // false silently when a target is fully masked.
                if (!this.ValidateTargets(targets, FailedToMakeRoutesMessage))
                {
                    return false;
                }

                router = Context.RoutingContext;
            }

            var results = new List<Result>();

            // AddRange enumerates the router's results before the using block disposes it.
            using (AddressRouter addressRouter = new AddressRouter(targets, router))
            {
                results.AddRange(addressRouter.MakeRoutes(subjects, null));
            }

            // Ok results and TheseAlreadyExist count as success. Any other result is treated as a
            // failure here.
            bool hasFailures = results.WhereNotOk().Any(result => result != Result.TheseAlreadyExist);

            if (hasFailures)
            {
                // The flag is read again under the lock, so if it turned false while routing ran,
                // the failures are not reported, yet false is still returned.
                lock (keywordsLengthAndfirstUserData)
                {
                    if (CloneDiskAndFindStore)
                    {
                        this.ReportFailures(FailedToMakeRoutesMessage, results);
                    }
                }
            }

            // Results of Ok and TheseAlreadyExist give true; a single result of any other type
            // gives false.
            return !hasFailures;
        }

        #region Helper methods

        private bool ValidateTargets(Address[] targets, string messagePrefix)
        {
            if (targets == null)
            {
                string message = messagePrefix + ": provided domains are invalid";
                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, message);
                Context.SendMessage(new ErrorMsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.Long));
                return false;
            }

            if (targets.Length == 0)
            {
                string message = messagePrefix + ": no domains provided for routing";
                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, message);
                Context.SendMessage(new ErrorMsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.Long));
                return false;
            }

            // Any target equal to Address.FullyMasked makes the check fail; for example, [a,
            // FullyMasked] returns false.
            return targets.All(target => !target.Equals(Address.FullyMasked));
        }

        private void ReportFailures(string messagePrefix, IEnumerable<Result> results)
        {
            Dictionary<Result, int> failureCounts = new Dictionary<Result, int>();

            // WhereNotOk is used here without excluding TheseAlreadyExist, so when a real failure
            // triggers this report, those results are counted and reported too.
            foreach (Result failure in results.WhereNotOk())
            {
                if (failureCounts.ContainsKey(failure))
                {
                    ++failureCounts[failure];
                }
                else
                {
                    failureCounts[failure] = 1;
                }
            }

            // One message is sent per failure type, with the total count. Three identical
            // failures send one message, with count 3.
            foreach (KeyValuePair<Result, int> failureCount in failureCounts)
            {
                // Example: three failures of one Result type give a single message ending in
                // "(count 3)", with the Result itself in the middle.
                string message = string.Format("{0}: {1} (count {2})", messagePrefix, failureCount.Key, failureCount.Value);
                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, message);
                Context.SendMessage(new ErrorMsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.Long));
            }
        }

        #endregion Helper methods
    }
}

/*
 * Makes and removes routes between a session's subject domains and given addresses through
 * AddressRouter, and reports failures to the client as grouped error messages. Each public method
 * follows one pattern. While holding the base lock it checks CloneDiskAndFindStore, validates its
 * input, copies the domain addresses and captures the Router. It then releases the lock and runs
 * the routing calls. It takes the lock again only to report non-Ok results, and only if
 * CloneDiskAndFindStore is still true. Result arrays are flattened into one list, and
 * SendErrorMessages sends one message per distinct failing code.
 */
namespace RoutingEngine.ClientServices
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Querying;

    using PRIRORA.NetworkTypes;

    using PRIRORA.Routing.Remote.Querying;

    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.ClientServices;
    using PRIRORA.RoutingEngine.ClientServices.Querying;
    using PRIRORA.RoutingEngine.ClientServices.Routing;
    using PRIRORA.RoutingEngine.ClientServices.Subjects;

    using PRIRORA.UtilsLib;

    /// <summary>
    /// Makes and unmakes routes between the subject domains of a session and the provided addresses.
    /// </summary>
    internal sealed class WindowLoaderActivityQueue : PartitionScopeActivityQueue
    {
        /// <summary>
        /// The set actions string.
        /// </summary>
        private const string MakeRoutesFailedMessage = "Failed to make route(s)";

        /// <summary>
        /// The unset actions string.
        /// </summary>
        private const string UnmakeRoutesFailedMessage = "Failed to unmake route(s)";

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowLoaderActivityQueue" />
        ///  class.
        /// </summary>
        /// <param name="queryHeader">
        /// The session context.
        /// </param>
        /// <param name="currentKeywords">
        /// The value passed to the base queue.
        /// </param>
        /// <param name="firstUserData">
        /// The subject to domains mapper.
        /// </param>
        internal WindowLoaderActivityQueue(ISessionContext queryHeader, int currentKeywords, SubjectsToDomainsMapper firstUserData)
            : base(queryHeader, currentKeywords, firstUserData)
        {
        }

        /// <summary>
        /// Makes routes from the subject domains to the provided addresses.
        /// </summary>
        /// <param name="queryHeader">
        /// The addresses.
        /// </param>
        /// <param name="currentKeywords">
        /// The behaviour.
        /// </param>
        /// <returns>
        /// True if the action was successful, false otherwise.
        /// </returns>
        public bool CheckClientAndFindStore(Address[] queryHeader, RoutingBehaviour currentKeywords)
        {
            Address[] clientsAddress = queryHeader;

            List<Address> queryResult;
            Router routingContext;

            // The lock covers only reading shared state. Route making runs after it is released,
            // so the lock is not held during router calls.
            lock (keywordsLengthAndfirstUserData)
            {
                // When the flag is false, the method returns false without sending any message.
                if (!this.CloneDiskAndFindStore)
                {
                    return false;
                }

                // Null or empty input sends an error message. An address equal to FullyMasked
                // returns false with no message.
                if (!this.ValidateAddresses(clientsAddress, MakeRoutesFailedMessage))
                {
                    return false;
                }

                SubjectDomainMap subjectDomainMap = this.SubjectDomainMap;
                if (subjectDomainMap == null)
                {
                    return false;
                }

                // One target address per subject domain, in map order; these are the route sources
                // handed to MakeRoutes.
                queryResult = new List<Address>(subjectDomainMap.Domains.Length);
                foreach (Domain domain in subjectDomainMap.Domains)
                {
                    queryResult.Add(domain.Address);
                }

                // The router is captured under the lock and used after release, so routing works
                // from a snapshot taken under the lock.
                routingContext = this.Context.RoutingContext;
            }

            List<Result> queryResult2 = new List<Result>();
            // The router is built over the caller's addresses and disposed as soon as MakeRoutes
            // returns.
            using (AddressRouter clientListAddress3 = new AddressRouter(clientsAddress, routingContext))
            {
                queryResult2.AddRange(clientListAddress3.MakeRoutes(queryResult, currentKeywords));
            }

            // true means at least one failure. The method therefore returns true only when every
            // result is Ok, and an empty result list counts as success.
            bool result = queryResult2.Any(r => r != Result.Ok);
            if (result)
            {
                lock (keywordsLengthAndfirstUserData)
                {
                    // The flag is checked again because it may have changed while routing ran
                    // without the lock.
                    if (this.CloneDiskAndFindStore)
                    {
                        this.SendErrorMessages(MakeRoutesFailedMessage, queryResult2);
                    }
                }
            }

            return !result;
        }

        /// <summary>
        /// Unmakes all routes on the provided addresses.
        /// </summary>
        /// <param name="queryHeader">
        /// The addresses.
        /// </param>
        public void DisconnectViewAndFindStore(Address[] queryHeader)
        {
            // Unlike the other methods, this does not need the subject domain map. It removes
            // every route on the given addresses, whatever their source.
            Router routingContext;
            lock (keywordsLengthAndfirstUserData)
            {
                if (!this.CloneDiskAndFindStore)
                {
                    return;
                }

                if (!this.ValidateAddresses(queryHeader, UnmakeRoutesFailedMessage))
                {
                    return;
                }

                routingContext = this.Context.RoutingContext;
            }
            List<Result> list2 = new List<Result>();
            using (AddressRouter addressRouter = new AddressRouter(queryHeader, routingContext))
            {
                // One result array per address router entry; the arrays are flattened so failures
                // across all addresses are counted together.
                Result[][] array = addressRouter.UnmakeAllRoutes();
                foreach (Result[] array2 in array)
                {
                    foreach (Result item in array2)
                    {
                        list2.Add(item);
                    }
                }
            }
            if (list2.Any((Result r) => r != Result.Ok))
            {
                lock (keywordsLengthAndfirstUserData)
                {
                    if (this.CloneDiskAndFindStore)
                    {
                        this.SendErrorMessages(UnmakeRoutesFailedMessage, list2);
                    }
                }
            }
        }

        /// <summary>
        /// Unmakes the routes from the subject domains on the provided addresses.
        /// </summary>
        /// <param name="queryHeader">
        /// The addresses.
        /// </param>
        public void ProcessGroupAndFindStore(Address[] queryHeader)
        {
            // Removes only the routes whose sources are the subject domains on the given
            // addresses. There is no return value; failures are reported only as messages.
            Address[] addresses = queryHeader;
            Address[] queryResult;
            Router routingContext;
            lock (keywordsLengthAndfirstUserData)
            {
                if (!this.CloneDiskAndFindStore)
                {
                    return;
                }

                if (!this.ValidateAddresses(addresses, UnmakeRoutesFailedMessage))
                {
                    return;
                }

                SubjectDomainMap subjectDomainMap = this.SubjectDomainMap;
                if (subjectDomainMap == null)
                {
                    return;
                }

                // Domain addresses are copied into an array under the lock so the map can change
                // afterwards without affecting this call.
                queryResult = new Address[subjectDomainMap.Domains.Length];
                for (int id = 0; id < queryResult.Length; id++)
                {
                    queryResult[id] = subjectDomainMap.Domains[id].Address;
                }

                routingContext = this.Context.RoutingContext;
            }
            List<Result> clientListAddress2 = new List<Result>();
            using (AddressRouter clientListAddress3 = new AddressRouter(addresses, routingContext))
            {
                // Failures are reported with the same prefix as DisconnectViewAndFindStore.
                Result[][] queryResult2 = clientListAddress3.UnmakeRoutes(queryResult, "UnmakeSubjectRoutes");
                foreach (Result[] queryResult3 in queryResult2)
                {
                    clientListAddress2.AddRange(queryResult3);
                }
            }
            if (clientListAddress2.Any((Result r) => r != Result.Ok))
            {
                lock (keywordsLengthAndfirstUserData)
                {
                    if (this.CloneDiskAndFindStore)
                    {
                        this.SendErrorMessages(UnmakeRoutesFailedMessage, clientListAddress2);
                    }
                }
            }
        }

        /// <summary>
        /// Unmakes all routes in which the subject domains are routed.
        /// </summary>
        public void GenerateXmlFileAndFindStore()
        {
            // Unlike the other methods, the routes query itself runs while the lock is held. Only
            // the unmaking runs after release.
            Address[] subjectDomainsArray;
            IList<RoutingQueryResult> results;
            Router routingContext;

            lock (keywordsLengthAndfirstUserData)
            {
                if (!this.CloneDiskAndFindStore)
                {
                    return;
                }

                // No map, or a map without domains, ends the call with no message.
                Domain[] subjectDomains = this.SubjectDomainMap?.Domains;
                if (subjectDomains == null)
                {
                    return;
                }

                //// Query routes (places where the domains are the subject)
                using (RoutesQuery routesQuery = new RoutesQuery(QuerySubjects.BuildFromDomains(subjectDomains), this.Context.RoutingContext))
                {
                    // The query is disposed as soon as its results are read; only the returned
                    // list is used afterwards.
                    results = routesQuery.Run();
                }

                // Nested results are flattened parent first, and only entries where the subject is
                // routed are kept; these give the addresses to clear.
                results = results
                    .DeepTraverseParentToChild(queryResult => queryResult.SafeEnumerableOfNested)
                    .Where(queryResult => queryResult.SubjectIsRouted)
                    .ToList();

                // When nothing is routed there is nothing to unmake, so no router is created and
                // no message is sent.
                if (results.Count == 0)
                {
                    return;
                }

                subjectDomainsArray = new Address[subjectDomains.Length];
                for (int id = 0; id < subjectDomains.Length; id++)
                {
                    subjectDomainsArray[id] = subjectDomains[id].Address;
                }

                routingContext = this.Context.RoutingContext;
            }
            List<Result> clientListAddress = new List<Result>();
            // The router runs over the addresses found by the query, not over caller input,
            // removing routes from every subject domain.
            using (AddressRouter clientListAddress2 = new AddressRouter(results.GetAddresses(), routingContext))
            {
                Result[][] queryResult = clientListAddress2.UnmakeRoutes(subjectDomainsArray, "UnmakeAllSubjectRoutes");
                foreach (Result[] queryResult2 in queryResult)
                {
                    clientListAddress.AddRange(queryResult2);
                }
            }
            if (clientListAddress.Any((Result r) => r != Result.Ok))
            {
                lock (keywordsLengthAndfirstUserData)
                {
                    if (this.CloneDiskAndFindStore)
                    {
                        this.SendErrorMessages(UnmakeRoutesFailedMessage, clientListAddress);
                    }
                }
            }
        }

        /// <summary>
        /// Validates the provided addresses.
        /// </summary>
        /// <param name="addresses">
        /// The addresses.
        /// </param>
        /// <param name="actionName">
        /// The name of the action, used as message prefix.
        /// </param>
        /// <returns>
        /// True if the addresses are valid, false otherwise.
        /// </returns>
        private bool ValidateAddresses(Address[] addresses, string actionName)
        {
            // A null array and an empty array each send their own long status message as well as
            // tracing.
            if (addresses == null)
            {
                string message = actionName + ": provided domains are invalid";
                ((TraceSource)this.TraceSource).TraceEvent(TraceEventType.Error, 0, message);
                this.Context.SendMessage(new ErrorMsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.Long));
                return false;
            }

            if (addresses.Length == 0)
            {
                string message = $"{actionName}: no domains provided for routing";
                ((TraceSource)this.TraceSource).TraceEvent(TraceEventType.Error, 0, message);
                this.Context.SendMessage(new ErrorMsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.Long));
                return false;
            }

            // Reached only with a non-empty array, so All is not true by default here. Any address
            // equal to FullyMasked rejects the whole call with no trace or message.
            return addresses.All(
                ipAddress =>
                    {
                        if (ipAddress.Equals(Address.FullyMasked))
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    });
        }

        /// <summary>
        /// The send message.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="results">
        /// The results.
        /// </param>
        private void SendErrorMessages(string message, IEnumerable<Result> results)
        {
            // Maps each failing Result code to how often it occurred in this call.
            Dictionary<Result, int> fileNameMap = new Dictionary<Result, int>();

            // One message is sent for each distinct failed code, with the total count for that
            // code. For example, three Timeout results give one message with count 3.
            foreach (Result result in results.WhereNotOk())
            {
                if (fileNameMap.ContainsKey(result))
                {
                    fileNameMap[result] += 1;
                }
                else
                {
                    fileNameMap[result] = 1;
                }
            }

            foreach (KeyValuePair<Result, int> entry in fileNameMap)
            {
                // Each distinct code is traced and sent to the client as a long-duration error
                // message, prefixed with the action's failure text.
                string text = string.Format("{0}: {1} (count {2})", message, entry.Key, entry.Value);
                ((TraceSource)this.TraceSource).TraceEvent(TraceEventType.Error, 0, text);
                this.Context.SendMessage(new ErrorMsgEventArgs(text, MsgAssignerArgs.StatusMessageDuration.Long));
            }
        }
    }
}

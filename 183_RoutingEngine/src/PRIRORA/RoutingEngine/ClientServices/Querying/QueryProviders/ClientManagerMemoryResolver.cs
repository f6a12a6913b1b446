/*
 * Handles a batch of addresses for a query session in two passes. First, for every subject in
 * UnregisterPartitionAndJoinDirectory, the query results matching the batch addresses are
 * gathered, and subjects with none are discarded. Second, for every subject in
 * ListEditorAndJoinDirectory(), each batch address is resolved to a domain and the results for the
 * domain addresses are gathered. The first set goes to IncreaseQueueAndJoinDirectory and the
 * second to SplitConditionAndJoinDirectory, each only when non-empty, inside Start and Stop trace
 * events.
 */
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.UtilsLib;


namespace PRIRORA.RoutingEngine.ClientServices.Querying.QueryProviders
{

    internal sealed class ClientManagerMemoryResolver : ToolboxCollectionMemoryResolver<ClientManagerMemoryResolver.ConditionDictionaryMemoryResolver>
    {
        /// <summary>
        /// Batch item carrying the Address to look up.
        /// </summary>
        public struct ConditionDictionaryMemoryResolver
        {
            public Address Address { get; set; }
        }


        public ClientManagerMemoryResolver(TraceSource traceSource) : base(traceSource)
        {
        }


        protected override void UnregisterMenuItemAndJoinDirectory(ConditionDictionaryMemoryResolver[] batch, QuerySession session)
        {
            dataInstance.TraceEvent(TraceEventType.Start, 0, "DomainUnregistrationBatchProcessor.Process(count: {0})", batch.Length);

            try
            {
                var tRegistrations = session.UnregisterPartitionAndJoinDirectory;
                if (tRegistrations == null)
                    return;

                // Nulls from the lookup are removed before Distinct, and the Where keeps only
                // subjects with at least one matching result.
                var tQueryResults =
                    tRegistrations
                    .Select(tResponse => new
                    {
                        SubjectId = tResponse.Key,
                        ExistingResults = batch
                                        .Select(tItem => tItem.Address)
                                        .SelectMany(tResponse.Value.PrintConditionAndJoinDirectory)
                                        .WhereNotNull()
                                        .Distinct()
                                        .ToArray(),
                        CacheId = tResponse.Value.CopyComponentAndJoinDirectory
                    })
                    .Where(result => result.ExistingResults.Length != 0)
                        .ToArray();

                var tActiveRegistrations = session.ListEditorAndJoinDirectory();

                // Returning here also skips IncreaseQueueAndJoinDirectory, so neither result set
                // is sent when the active registrations are null, even if the first pass found
                // results.
                if (tActiveRegistrations == null)
                    return;

                // Unlike the first pass, no subject is filtered out here, so subjects whose
                // addresses resolve to no domain still appear with an empty results array;
                // Distinct applies to the domain objects before they are projected to their
                // Address.
                var tRefreshedResults =
                    tActiveRegistrations
                        .Select(tRegistration => new
                        {
                            SubjectId = tRegistration.Key,
                            RefreshedResults = batch.Select(tItem => tRegistration.Value.EditWindowAndJoinDirectory(tItem.Address))
                                                    .WhereNotNull()
                                                    .Distinct()
                                                    .Select(tDomain => tDomain.Address)
                                                    .SelectMany(tRegistration.Value.PrintConditionAndJoinDirectory)
                                                    .ToArray(),
                            CacheId = tRegistration.Value.CopyComponentAndJoinDirectory
                        })
                        .ToArray();

                dataInstance.TraceEvent(TraceEventType.Information, 0, "DomainRegistrationBatchProcessor.Process(count: {0}) refreshed {1}", batch.Length, tQueryResults.Length);

                if (tQueryResults.Length != 0)
                {
                    session.IncreaseQueueAndJoinDirectory(tQueryResults.Select(tResult => new Routing.Remote.Querying.SubjectAndQueryResults(tResult.SubjectId, tResult.ExistingResults, tResult.CacheId)));
                }

                // This count is the number of active subjects, including those with empty results.
                dataInstance.TraceEvent(TraceEventType.Information, 0, "DomainRegistrationBatchProcessor.Process(count: {0}) refreshed {1}", batch.Length, tRefreshedResults.Length);

                if (tRefreshedResults.Length != 0)
                {
                    session.SplitConditionAndJoinDirectory(tRefreshedResults.Select(tResult => new Routing.Remote.Querying.SubjectAndQueryResults(tResult.SubjectId, tResult.RefreshedResults, tResult.CacheId)));
                }
            }
            finally
            {
                dataInstance.TraceEvent(TraceEventType.Stop, 0, "DomainUnregistrationBatchProcessor.Process(count: {0})", batch.Length);
            }
        }
    }
}

/*
 * Wraps a dictionary from subjects to their current result holders and answers queries against it.
 * LoadControl looks up a subject, and QuoteOptions keeps only results whose cache id still matches
 * the holder's. NavigateSolution turns every entry into deduplicated results and drops the entries
 * that have none.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RoutingEngine.ClientServices
{
    using Routing.Remote;
    using Routing.Remote.Querying;
    using Utils;


    internal sealed class QueueSiteRegistryTree : IEnumerable<KeyValuePair<Subject, DeploymentManagerRegistryTree>>
    {
        private readonly Dictionary<Subject, DeploymentManagerRegistryTree> urlList = new Dictionary<Subject, DeploymentManagerRegistryTree>();
        public QueueSiteRegistryTree(Dictionary<Subject, DeploymentManagerRegistryTree> urlList)
        {
            // Stores the caller's dictionary by reference, replacing the initialised one, so later
            // changes by the caller are visible here.
            this.urlList = urlList;
        }

        public Dictionary<Subject, DeploymentManagerRegistryTree> UnregisterEditor { get { return urlList; } }

        public int InsertPane { get { return urlList.Count; } }

        public DeploymentManagerRegistryTree LoadControl(Subject urlList)
        {
            // Passes null as the fallback, which callers test to detect an unknown subject.
            return AssemblyResolverStubLoader.ConnectWindow(this.urlList, urlList, null);
        }

        public SubjectAndQueryResults[] QuoteOptions(IEnumerable<SubjectAndQueryResults> urlList)
        {
            return urlList.Where(x => SplitStore(x)).ToArray();
        }

        public SubjectAndQueryResults[] NavigateSolution(Func<DeploymentManagerRegistryTree, IEnumerable<RoutingQueryResult>> urlList)
        {
            // ToArray runs the selector once per entry. Distinct removes repeated results within
            // an entry, and entries left empty are skipped.
            var hasAssemblyPointWithNoNodesSolvingHandle = this.urlList
                .Select(x => new AssistantInfoRegistryTree<Subject, ulong, RoutingQueryResult[]>(x.Key, x.Value.SortStreamAndTestStream, urlList(x.Value).Distinct().ToArray()))
                .Where(x => DisconnectDialog(x));

            return hasAssemblyPointWithNoNodesSolvingHandle.Select(x => SortForm(x)).ToArray();
        }

        public IEnumerator<KeyValuePair<Subject, DeploymentManagerRegistryTree>> GetEnumerator()
        {
            return urlList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private bool SplitStore(SubjectAndQueryResults urlList)
        {
            var zUrlList = LoadControl(urlList.Subject);
            // Drops stale results: if the holder's id is now 5, a result carrying 4 is filtered
            // out, as is any result whose subject is gone.
            return zUrlList != null && zUrlList.SortStreamAndTestStream == urlList.ResultsCacheId;
        }

        private static bool DisconnectDialog(AssistantInfoRegistryTree<Subject, ulong, RoutingQueryResult[]> urlList)
        {
            return urlList.updatedResults.Length > 0;
        }
        private static SubjectAndQueryResults SortForm(AssistantInfoRegistryTree<Subject, ulong, RoutingQueryResult[]> urlList)
        {
            return new SubjectAndQueryResults(urlList.subject, urlList.updatedResults, urlList.resultsCacheId);
        }
    }



}

/*
 * Defines the request kinds and the routing config arguments that hold a request kind, subjects
 * and query results. Clone copies the base arguments, then replaces the subjects with a DeepClone
 * and the query results with a new array. The clone therefore never holds the original's query
 * results array instance, and writes to its array do not reach the original.
 */
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.UtilsLib;

namespace Routing.NetworkClient
{
    // Carries routing config info and the subjects to the auto-routing functions.

    // Request kind for CommandLoaderRegistryTree.
    public enum ActivityResolverRegistryTree
    {
        urlList,
        cancelInitialized,
        parentVersion,
        childUrl,
        userDataID
    }

    public class CommandLoaderRegistryTree : ValueEventArgs
    {
        private ActivityResolverRegistryTree request;
        private SubjectCollection subjects;
        private RoutingQueryResult[] queryResults;

        public CommandLoaderRegistryTree()
        {
        }

        public ActivityResolverRegistryTree Request
        {
            get { return request; }
            set { request = value; }
        }

        public SubjectCollection Subjects
        {
            get { return subjects; }
            set { subjects = value; }
        }

        public RoutingQueryResult[] QueryResults
        {
            get { return queryResults; }
            set { queryResults = value; }
        }

        public override object Clone()
        {
            // Fields that are null here keep whatever base.Clone gave the clone.
            var clone = (CommandLoaderRegistryTree)base.Clone();

            // Each property is read once into a local so the null check and the cloned value use
            // the same reference.
            var subjects = Subjects;
            if (subjects != null)
                clone.Subjects = (SubjectCollection)subjects.DeepClone();

            var queryResults = QueryResults;
            if (queryResults != null)
                clone.QueryResults = NetworkHelperStubLoader.ConnectWindow(queryResults).ToArray();

            return clone;
        }
    }
}

/*
 * Wraps route and query-service lookups for subjects. A PartitionHelperActivityQueue owns one
 * AutoRoutablesQuery and a process-wide unique id. Its JoinCommand snapshots that query's results
 * into an array, which enumeration then replays. ReferenceDesignerActivityQueue and
 * DeploymentSerializerActivityQueue each map a Subject to one such per-subject holder and offer a
 * lookup. They also offer a filter that keeps an incoming result only when its ResultsCacheId
 * matches the id of the holder now mapped to that subject, so results tagged by a replaced holder
 * are dropped.
 */
namespace RoutingEngine.ClientServices
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.Routing.Remote;
    using PRIRORA.Routing.Remote.Querying;
    using PRIRORA.RoutingEngine.ClientServices.Querying;

    using PRIRORA.UtilsLib;

    /// <summary>
    /// Results are a snapshot: changes to what the query would return are seen only after
    /// JoinCommand runs again.
    /// </summary>
    internal sealed class PartitionHelperActivityQueue : IEnumerable<AutoRoute>
        
    {
        /// <summary>
        /// Ids rise by one per instance from 0 and are taken under nextIdLock, so concurrent
        /// construction never hands out the same id.
        /// </summary>
        private static ulong nextId;
        private static readonly object nextIdLock = new object();

        /// <summary>
        /// Stays null until JoinCommand first runs, so enumerating before that makes the foreach
        /// dereference null and throw NullReferenceException.
        /// </summary>
        private AutoRoute[] routes;

        private readonly ulong id;
        private readonly AutoRoutablesQuery query;
        public PartitionHelperActivityQueue(AutoRoutablesQuery query)
            {
            PriroraAssert.Assert(query != null, "query != null");
            lock (nextIdLock)
                this.id = nextId++;
            this.query = query;
        }
        public void JoinCommand()
        {
            // Runs the query now and copies every result into a fresh array, replacing any earlier
            // snapshot, so repeated calls refresh what later enumerators see.
            this.routes = this.Query.Run().ToArray();
        }
        public ulong Id => this.id;
        private AutoRoutablesQuery Query => this.query;
        #region IEnumerable Members

        public IEnumerator<AutoRoute> GetEnumerator()
        {
            // The array is read from the field once, at the first MoveNext, so a JoinCommand call
            // during enumeration swaps the field but not the array being walked.
            foreach (var f in this.routes)
            {
                yield return f;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        #endregion
    }

    internal sealed class ReferenceDesignerActivityQueue : IEnumerable<KeyValuePair<Subject, PartitionHelperActivityQueue>>
    {
        /// <summary>
        /// Held as passed, not copied, so changes the caller makes to the dictionary afterwards are
        /// visible here.
        /// </summary>
        private readonly Dictionary<Subject, PartitionHelperActivityQueue> routablesBySubject;
        public ReferenceDesignerActivityQueue(Dictionary<Subject, PartitionHelperActivityQueue> routablesBySubject)
        {
            PriroraAssert.Assert(routablesBySubject != null);
            this.routablesBySubject = routablesBySubject;
        }

        #region Static Fields

        /// <summary>
        /// Shared only by the static empty instance below, and nothing in this class adds to it, so
        /// currentKeywords always reports zero entries and every lookup on it yields null.
        /// </summary>
        private static readonly Dictionary<Subject, PartitionHelperActivityQueue> emptyRoutables = new Dictionary<Subject, PartitionHelperActivityQueue>();
        public static readonly ReferenceDesignerActivityQueue currentKeywords = new ReferenceDesignerActivityQueue(emptyRoutables);

        #endregion Static Fields

        #region Public Properties

        public int ConnectEmulator => this.routablesBySubject.Count;

        #endregion Public Properties

        #region Public Methods

        public PartitionHelperActivityQueue JoinCommand(Subject subject)
        {
            PriroraAssert.Assert(subject != null);
            // Returns null when the subject has no mapped holder, which ChangeVector then treats
            // as stale.
            return this.routablesBySubject.TryGetValueOrDefault(subject, null);
        }

        public SubjectAndAutoRoutes[] ChangeVector(IEnumerable<SubjectAndAutoRoutes> subjectsAndAutoRoutes)
        {
            PriroraAssert.Assert(subjectsAndAutoRoutes != null);
            PriroraAssert.Assert(PriroraAssert.ForAll(subjectsAndAutoRoutes, (item) => item != null));
            List<SubjectAndAutoRoutes> result = new List<SubjectAndAutoRoutes>();
            foreach (SubjectAndAutoRoutes subjectAndAutoRoute in subjectsAndAutoRoutes)
            {
                var autoRoutable = this.JoinCommand(subjectAndAutoRoute.Subject);
                // Keeps an item only when its subject still has a holder and the ids match. For
                // example, if subject S maps to a holder with Id 7, an item for S with
                // ResultsCacheId 5 is dropped and one with 7 is kept. An item for an unmapped
                // subject is dropped, and input order is preserved.
                if (autoRoutable != null && autoRoutable.Id == subjectAndAutoRoute.ResultsCacheId)
                {
                    result.Add(subjectAndAutoRoute);
                }
            }

            // Copies the kept items into an exactly sized array, so an empty or fully stale input
            // yields an empty array, never null.
            var resultArray = new SubjectAndAutoRoutes[result.Count];
            for (int i = 0; i < result.Count; i++)
            {
                resultArray[i] = result[i];
            }

            return resultArray;
        }

        #endregion Public Methods

        #region IEnumerable Members

        public IEnumerator<KeyValuePair<Subject, PartitionHelperActivityQueue>> GetEnumerator()
        {
            return this.routablesBySubject.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        #endregion
    }
    internal sealed class DeploymentSerializerActivityQueue : IEnumerable<KeyValuePair<Subject, PathServiceActivityQueue>>
    {
        private readonly Dictionary<Subject, PathServiceActivityQueue> servicesBySubject;
        public DeploymentSerializerActivityQueue(Dictionary<Subject, PathServiceActivityQueue> servicesBySubject)
        {
            PriroraAssert.Assert(servicesBySubject != null);
            this.servicesBySubject = servicesBySubject;
        }
        /// <summary>
        /// Exposes the live backing dictionary, so callers can read or change the very mapping that
        /// ConnectEmulator and JoinCommand use.
        /// </summary>
        public Dictionary<Subject, PathServiceActivityQueue> BuildAssistant => this.servicesBySubject;
        public int FreeCondition => this.servicesBySubject.Count;

        public PathServiceActivityQueue ConnectEmulator(Subject subject)
        {
            PriroraAssert.Assert(subject != null);
            return this.servicesBySubject.TryGetValueOrDefault(subject, null);
        }

        public SubjectAndQueryResults[] JoinCommand(IEnumerable<SubjectAndQueryResults> subjectsAndQueryResults)
        {
            PriroraAssert.Assert(subjectsAndQueryResults != null);
            PriroraAssert.Assert(PriroraAssert.ForAll(subjectsAndQueryResults, (item) => item != null));
            List<SubjectAndQueryResults> result = new List<SubjectAndQueryResults>();
            foreach (SubjectAndQueryResults subjectAndQueryResults in subjectsAndQueryResults)
            {
                var service = this.ConnectEmulator(subjectAndQueryResults.Subject);
                // Same staleness rule as ReferenceDesignerActivityQueue.ChangeVector, applied to
                // query-service holders: an item is kept only when its subject is mapped and the
                // service Id equals its ResultsCacheId.
                if (service != null && service.Id == subjectAndQueryResults.ResultsCacheId)
                {
                    result.Add(subjectAndQueryResults);
                }
            }

            var resultArray = new SubjectAndQueryResults[result.Count];
            for (int i = 0; i < result.Count; i++)
            {
                resultArray[i] = result[i];
            }

            return resultArray;
        }
        #region IEnumerable Members

        public IEnumerator<KeyValuePair<Subject, PathServiceActivityQueue>> GetEnumerator()
        {
            return this.servicesBySubject.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        #endregion
    }
}

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;

namespace PRIRORA.RoutingEngine.ClientServices.Querying
{
    /// <summary>
    /// Represents a live query that may be executed to ascertain routing state information.
    /// </summary>
    public abstract class Query : IDisposable
    {
        #region Constructors

        /// <summary>
        /// Constructs a query with the specified parameters.
        /// </summary>
        /// <param name="subjects">The subject or subjects to query for.</param>
        /// <param name="router">The router instance to be leveraged.</param>
        protected Query(QuerySubjects subjects, IRoutingContext router)
        {
            // Subjects must be present because the filters are built from them in the next steps.
            // The router, by contrast, may be null.
            PriroraAssert.Assert(subjects != null, "subjects != null");

            Subjects = subjects;
            // The filters are created once, from the subjects given here, and are not rebuilt if
            // Subjects is replaced later.
            queryFilters = new QueryFilters(RoutableIoStyle(Subjects.IOStyle), Subjects.AudioSampleRate);
            Router = router;
        }
        #endregion Constructors

        #region Fields

        private QuerySubjects querySubjects;
        private readonly QueryFilters queryFilters;
        private GroupingMode groupingMode;
        private IRoutingContext router;
        #endregion Fields

        #region Properties

        /// <summary>
        /// The subject collection addressed by this query.
        /// </summary>
        public QuerySubjects Subjects { get { return querySubjects; } private set { querySubjects = value; } }

        /// <summary>
        /// Gets the filters to be used while evaluating this query.
        /// </summary>
        public QueryFilters Filters { get { return queryFilters; } }

        /// <summary>
        /// Gets or sets the mode that will be used for grouping and ordering all matched entities.
        /// </summary>
        public GroupingMode GroupingMode
        {
            get { return groupingMode; }
            set { groupingMode = value; }
        }

        /// <summary>
        /// Gets the router being leveraged by this query.
        /// </summary>
        protected internal IRoutingContext Router { get { return router; } private set { router = value; } }

        /// <summary>
        /// Gets the DomainsManager of the owning router instance.
        /// </summary>
        protected static DomainsManager DomainsManager { get { return NetManager.Instance.Domains; } }
        #endregion Properties

        /// <summary>
        /// The I/O style of the domains that subjects of the given style are routed with: sources
        /// with destinations and the other way round; subjects of both styles with either.
        /// </summary>
        private static IoStyle RoutableIoStyle(IoStyle subjectsIoStyle)
        {
            return subjectsIoStyle == IoStyle.Any ? IoStyle.Any : IoStyle.Any & ~subjectsIoStyle;
        }

        #region Public Methods

        /// <summary>
        /// Evaluates this query against the queried router instance.
        /// </summary>
        /// <returns>
        /// An array of routing query results that satisfy this query. If zero results are available,
        /// an empty collection is returned.
        /// </returns>
        public abstract IList<RoutingQueryResult> Run();


        #region @ IDisposable
        /// <summary>
        /// Disposes of references to instances referenced by this object.
        /// </summary>
        public void Dispose()
        {
            // No finalizer is declared here, so this is the only path that reaches the managed
            // cleanup.
            Dispose(true);
        }

        /// <summary>
        /// Called by <see cref="IDisposable.Dispose"/>.
        /// </summary>
        /// <param name="canDisposeManagedResources">
        /// Should managed resources be disposed as well as unmanaged resources
        /// (false ONLY called when object is being finalized by Garbage Collector)
        /// </param>
        protected virtual void Dispose(bool canDisposeManagedResources)
        {
            // References are released only on an explicit dispose, and Run should not be called
            // afterwards because Subjects and Router are null by then.
            if (canDisposeManagedResources)
            {
                // Filters stays set after dispose because it is readonly.
                Subjects = null;
                Router = null;
            }
        }
        #endregion @ IDisposable
        #endregion Public Methods
    }
}

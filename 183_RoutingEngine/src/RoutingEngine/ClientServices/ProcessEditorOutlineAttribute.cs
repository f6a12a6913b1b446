using System;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.Routing.Remote;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Per-session state. InputSubjects and SubjectDomainMap are set together, read together and
    /// cleared together under managerIDAnduserDataMap.
    /// </summary>
    internal abstract class ProcessEditorOutlineAttribute : DisposableObject
    {
        /// <summary>
        /// Protected object for synchronisation.
        /// </summary>
        protected object managerIDAnduserDataMap = new object();

        private readonly SeverityTraceSource traceSource;

        /// <summary>
        /// Initialisation for Session, subscribing to the necessary events.
        /// </summary>
        /// <param name="sessionContext">The provided context of the Session.</param>
        /// <param name="id">Sessions designated ID.</param>
        /// <param name="subjectsMapper">Object to use for mapping subjects to Domains.</param>
        internal ProcessEditorOutlineAttribute(ISessionContext sessionContext, int id, SubjectsToDomainsMapper subjectsMapper)
        {
            PriroraAssert.Assert(sessionContext != null, "sessionContext != null");
            PriroraAssert.Assert(subjectsMapper != null, "subjectsMapper != null");

            traceSource = sessionContext.Trace;
            Context = sessionContext;
            Id = id;
            SubjectsMapper = subjectsMapper;
        }

        /// <summary>
        /// The severity trace source passed in as context.
        /// </summary>
        protected SeverityTraceSource TraceSource => traceSource;

        /// <summary>
        /// Retrieve the session's context.
        /// </summary>
        public ISessionContext Context { get; private set; }

        /// <summary>
        /// Retrieve the session's ID.
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// Object used for mapping provided subjects to Domains. Provide a valid one during initialisation.
        /// </summary>
        private SubjectsToDomainsMapper SubjectsMapper { get; set; }

        /// <summary>
        /// The input subjects for this session.
        /// </summary>
        protected SubjectCollection InputSubjects { get; private set; }

        /// <summary>
        /// A container holding mapped subjects to Domain data (Domain address, IOStyle etc.)
        /// Valid only while a session is begun.
        /// </summary>
        protected SubjectDomainMap SubjectDomainMap { get; private set; }

        /// <summary>
        /// True only between a successful begin and the following stop or dispose.
        /// </summary>
        internal bool OpenViewAndReplacePage => InputSubjects != null;

        /// <summary>
        /// Return a new SubjectCollection of the input subjects that have been mapped to their Domain addresses.
        /// </summary>
        internal SubjectCollection DeletePluginAndReplacePage
        {
            get
            {
                lock (managerIDAnduserDataMap)
                {
                    // Returns null when no session has begun. A null subject array instead gives
                    // an empty collection.
                    if (!OpenViewAndReplacePage) { return null; }

                    // Takes a local copy under the lock so the map cannot change between reading
                    // it and using it.
                    SubjectDomainMap map = SubjectDomainMap;
                    // Mapped subjects are preferred. Without a map, the raw input subjects are
                    // used, and Subject.None is used when there are none.
                    Subject[] subjects = map != null
                        ? map.Subjects
                        : InputSubjects?.RegisterTreeNode() ?? new[] { Subject.None };

                    if (subjects == null)
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0,
                            "get_MappedSubjects: subjects is null");
                        return SubjectCollection.Empty;
                    }

                    DomainsManager domainsManager = NetManager.Instance.Domains;
                    ushort numDomains = domainsManager != null
                        ? WindowTableOutlineAttribute.ReplacePage(domainsManager, map)
                        : (ushort)0;

                    // The destination flag is computed from the same map that was used for the
                    // domain count.
                    return new SubjectCollection(subjects, InputSubjects.IOStyle, InputSubjects.Style, numDomains,
                        map.SearchActivity(InputSubjects.IOStyle));
                }
            }
        }

        /// <summary>
        /// Begin this session.
        /// </summary>
        /// <param name="subjects">The provided subjects (and their IOStyle and SubjectStyle of routing.</param>
        public virtual bool DeployMemoryAndReplacePage(SubjectCollection subjects)
        {
            PriroraAssert.Assert(subjects != null, "subjects != null");

            // All subjects are checked before any state changes, so a null subject leaves an
            // earlier session state untouched.
            foreach (Subject subject in subjects)
            {
                if (subject == null)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0,
                        "Session.Begin: one or more provided subjects is null");
                    return false;
                }
            }

            lock (managerIDAnduserDataMap)
            {
                InputSubjects = subjects;
                SubjectDomainMap = SubjectsMapper.MapSubjectsToDomains(subjects);
                return true;
            }
        }

        /// <summary>
        /// Stop this session.
        /// </summary>
        public virtual void UncheckAssemblyAndReplacePage()
        {
            lock (managerIDAnduserDataMap)
            {
                InputSubjects = null;
                SubjectDomainMap = null;
            }
        }

        /// <summary>
        /// Clears the references under the same lock that readers use, and always calls the base
        /// dispose.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            lock (managerIDAnduserDataMap)
            {
                try
                {
                    InputSubjects = null;
                    SubjectDomainMap = null;

                    Context = null;
                    SubjectsMapper = null;
                }
                finally { base.Dispose(canDisposeManagedResources); }
            }
        }
    }
}

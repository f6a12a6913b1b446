namespace PRIRORA.RoutingEngine.ClientServices
{
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Routing.Remote;
    using PRIRORA.NetworkTypes.Routing;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.RoutingEngine.ClientServices.Subjects;

    /// <summary>
    /// Interface that exposes routing context to services.
    /// </summary>
    public interface ISessionContext
    {
        /// <summary>
        /// Gets routing context associated with service.
        /// </summary>
        IRoutingContext RoutingContext { get; }

        /// <summary>
        /// Gets the trace.
        /// </summary>
        /// <value>The trace.</value>
        SeverityTraceSource Trace { get; }

        /// <summary>
        /// Gets the routing layers the service listens to.
        /// </summary>
        PRIRORA.SolraLor.Layers RoutingLayers { get; }

        PRIRORA.SolraLor.Domains.Domain ConvertSubjectToDomain(Subject subject);

        /// <summary>
        /// Sends a message to the client of the service.
        /// </summary>
        void SendMessage(MsgEventArgs message);
    }

    public abstract class Session : DisposableObject
    {
        #region Fields

        /// <summary>
        /// Protected so derived sessions can guard their own data with the same lock that Begin,
        /// End and MappedSubjects use.
        /// </summary>
        protected object m_dataLock = new object();

        private readonly SeverityTraceSource m_traceSource;
        private ISessionContext m_sessionContext;
        private SubjectsToDomainsMapper m_subjectsMapper;
        private SubjectCollection m_subjects;
        private SubjectDomainMap m_subjectMap;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Default session constructor.
        /// </summary>
        /// <param name="sessionContext">Context of session.</param>
        /// <param name="subjectsMapper">Mapper converting subjects to domains.</param>
        internal Session(ISessionContext sessionContext, SubjectsToDomainsMapper subjectsMapper)
        {
            PRIRORA.UtilsLib.PriroraAssert.Assert(sessionContext != null, "sessionContext != null");
            PRIRORA.UtilsLib.PriroraAssert.Assert(subjectsMapper != null, "subjectsMapper != null");

            m_traceSource = sessionContext.Trace;

            Context = sessionContext;
            SubjectsMapper = subjectsMapper;
        }

        #endregion //Constructors

        #region Properties

        /// <summary>
        /// Gets trace to trace debug information.
        /// </summary>
        protected SeverityTraceSource TraceSource
        {
            get
            {
                return m_traceSource;
            }
        }

        /// <summary>
        /// Gets service associated with this session.
        /// </summary>
        public ISessionContext Context
        {
            get
            {
                return m_sessionContext;
            }
            private set
            {
                m_sessionContext = value;
            }
        }

        /// <summary>
        /// Gets mapper of subjects to domains.
        /// </summary>
        private SubjectsToDomainsMapper SubjectsMapper
        {
            get
            {
                return m_subjectsMapper;
            }
            set
            {
                m_subjectsMapper = value;
            }
        }

        /// <summary>
        /// Gets subject attributes used by this session.
        /// </summary>
        protected SubjectCollection InputSubjects
        {
            get
            {
                return m_subjects;
            }
            private set
            {
                m_subjects = value;
            }
        }

        /// <summary>
        /// Gets subject to domain mappings used by this session.
        /// </summary>
        protected SubjectDomainMap SubjectDomainMap
        {
            get
            {
                return m_subjectMap;
            }
            private set
            {
                m_subjectMap = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can get data.
        /// </summary>
        internal bool CanGetData
        {
            // True only between Begin and End, since those are the only places InputSubjects is
            // set and cleared.
            get { return InputSubjects != null; }
        }

        /// <summary>
        /// Gets the subjects mapped by this session.
        /// </summary>
        internal SubjectCollection MappedSubjects
        {
            get
            {
                lock (m_dataLock)
                {
                    // Returns null, not an empty collection, before Begin or after End.
                    if (!CanGetData)
                    {
                        return null;
                    }

                    // Check the mappings before anything - if we have no mappings then this is a special session
                    // designed to only listen for any subject. We'll just create a dummy object to act the
                    // part of the single subject.
                    Subject[] outputSubjects = SubjectDomainMap != null ? SubjectDomainMap.Subjects : new Subject[] { RoutingSubject.None };
                    // A map can exist yet return null subjects; that case gives an empty
                    // collection instead of null.
                    if (outputSubjects == null)
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, "get_MappedSubjects: subjects is null");
                        return SubjectCollection.Empty;
                    }

                    // determine routing style ourselves.
                    ushort routingStyle = Context.RoutingContext.NetManager.Domains?.CountDomains(SubjectDomainMap) ?? 0;

                    // determine whether the subject refers to leaves. if subject refers anywhere a service, we say it does not refer any leaves.
                    bool isLeaf = ReferencesLeaves(Context, SubjectDomainMap, InputSubjects.IOStyle);
                    return new SubjectCollection(outputSubjects, InputSubjects.IOStyle, InputSubjects.Style, routingStyle);
                }
            }
        }

        #endregion //Properties

        private static bool ReferencesLeaves(ISessionContext sessionContext, SubjectDomainMap subjectMapping, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle ioStyle)
        {
            bool IsSubDomainRouted(PRIRORA.SolraLor.Domains.Domain subDomain)
            {
                return IsDomainRouted(subDomain, sessionContext);
            }


            // Only destination subjects can refer to routed leaves; every other io style gives
            // false.
            if (ioStyle != RoutingAssignerArgs.IoStyle.Destination)
            {
                return false;
            }

            Subject[] subjects = subjectMapping?.Subjects;
            if (subjects == null)
            {
                return false;
            }

            foreach (Subject subject in subjects)
            {
                Domain domain = subjectMapping.GetDomain(subject);
                if (domain == null)
                {
                    continue;
                }

                // Without a domains manager nothing counts as routed, as MappedSubjects then counts
                // no domains.
                DomainsManager domainsManager = sessionContext.RoutingContext.NetManager.Domains;
                if (domainsManager == null)
                {
                    return false;
                }

                Domain[] subDomains = domainsManager.GetSubDomains(domain.Address, RoutingAssignerArgs.IoStyle.None, Signals.None);

                // Routed if any one sub domain is routed; a domain with sub domains is never
                // checked itself.
                if (subDomains.Any(IsSubDomainRouted))
                {
                    return true;
                }

                // A domain without sub domains is judged by its own routes.
                if (subDomains.Length == 0 && IsDomainRouted(domain, sessionContext))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks whether the domain has at least as many routed addresses as it sums signals.
        /// </summary>
        /// <param name="domain">Domain to check.</param>
        /// <param name="sessionContext">Context of the session.</param>
        /// <returns>True if the domain is routed.</returns>
        private static bool IsDomainRouted(PRIRORA.SolraLor.Domains.Domain domain, ISessionContext sessionContext)
        {
            // Domains that do not sum signals need zero routed addresses, so they always count as
            // routed.
            uint count = 0;
            if (domain is PRIRORA.SolraLor.Domains.ISumsSignals sumCounter)
            {
                count = sumCounter.SummingCount;
            }

            // With no routed addresses the length is taken as zero; a summing count of 2 then
            // needs at least 2 routed addresses.
            return (sessionContext.RoutingContext.Routes.GetRoutedAddresses(domain.Address)?.Length ?? 0) >= count;
        }

        /// <summary>
        /// Begins the session with the given subjects.
        /// </summary>
        /// <param name="subjects">Subjects of the session.</param>
        /// <returns>False if one of the subjects is null.</returns>
        public virtual bool Begin(SubjectCollection subjects)
        {
            PriroraAssert.Assert(subjects != null, "subjects != null");

            // Rejected before taking the lock, so a failed Begin leaves earlier subjects and
            // mappings untouched.
            if (subjects.Any(subject => subject == null))
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Session.Begin: one or more provided subjects is null");
                return false;
            }

            lock (m_dataLock)
            {
                // store arguments.
                InputSubjects = subjects;

                // convert subjects to domain using converter.
                SubjectDomainMap = SubjectsMapper.MapSubjectsToDomains(subjects);
                return true;
            }
        }

        /// <summary>
        /// Ends the session.
        /// </summary>
        public virtual void End()
        {
            lock (m_dataLock)
            {
                InputSubjects = null;
                SubjectDomainMap = null;
            }
        }

        /// <summary>
        /// Releases managed and unmanaged resources
        /// </summary>
        /// <param name="canDisposeManagedResources">Specifies that managed resources can be disposed.</param>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            lock (m_dataLock)
            {
                try
                {
                    InputSubjects = null;
                    SubjectDomainMap = null;
                    // Context and mapper are cleared last, so nothing may use this session after
                    // disposal.
                    Context = null;
                    SubjectsMapper = null;
                }
                finally
                {
                    base.Dispose(canDisposeManagedResources);
                }
            }
        }
    }
}

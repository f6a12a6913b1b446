/*
 * Hosts per-session routing services. A base service keeps sessions keyed by integer id, and each
 * session holds the subjects it was started with plus a subject-to-domain map built when it
 * begins. StartSession, StopSession and RestartSession run under one lock: they end any existing
 * session for the id, create a new one through the subclass, store it and call Begin, which maps
 * subjects to domains through a mapper chosen by the service. Mapping hands each subject to
 * RoutingSubjectToDomainConverter, a shared MEF part that registrars fill with source and
 * destination converters. The manual and auto services look up a session by id and forward route
 * requests to it, while SendMessage reports errors back through the client callback.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.ServiceModel;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RemotingFramework;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

#endregion

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Root class for routing services.
    ///   Manages routing sessions.
    ///   Implements IRoutingServiceCallback, which is used within service actions to send
    ///   notifications to the routing-service-client
    ///
    /// When the class is disposed routing sessions should end.
    /// </summary>
    /// <typeparam name="SessionT">
    ///   Type of routing service session.
    ///   Must specify a dependency to RoutingServiceSession.
    /// </typeparam>
    /// <typeparam name="CallbackContractT">
    ///   Contract of correct routing service.
    ///   This base class implements part of this contract.
    /// </typeparam>
    internal abstract class RoutingServiceBase<SessionT, CallbackContractT>
        : ServiceWithCallback<CallbackContractT>, IService, ISessionContext
        where SessionT : RoutingServiceSession
        where CallbackContractT : class
    {
        #region Declarations - Private

        /// <summary>
        /// Value that RoutingLayers holds until a caller sets it.
        /// </summary>
        public const Layers DefaultRoutingLayers = Layers.Request;
        readonly SeverityTraceSource trace;
        /// <summary>
        /// Guards CurrentSessions and Subjects in StartSession, StopSession and RestartSession, so
        /// an end-then-init sequence for one id cannot interleave with another of these calls.
        /// </summary>
        private readonly object sessionsLock = new object();
        private Layers routingLayers = DefaultRoutingLayers;

        #endregion

        #region Constructors

        /// <summary>
        /// The trace source is kept here as well as passed to the base, so Trace can hand it to
        /// sessions through ISessionContext.
        /// </summary>
        protected RoutingServiceBase(string name, SeverityTraceSource trace) : base(name, trace)
        {
            this.trace = trace;
        }

        #endregion

        #region Methods - Public, ISessionContext

        public SeverityTraceSource Trace => trace;

        /// <summary>
        /// Plain read-write value exposed to sessions through ISessionContext; nothing here checks
        /// or restricts what is assigned.
        /// </summary>
        public Layers RoutingLayers
        {
            get
            {
                return routingLayers;
            }

            set
            {
                routingLayers = value;
            }
        }

        /// <summary>
        /// Every service returns the one Router singleton as its routing context.
        /// </summary>
        public Router RoutingContext => Router.Instance;

        /// <summary>
        /// Subclasses decide how a message reaches the client; TryGetSession uses it to report a
        /// missing session.
        /// </summary>
        public abstract void SendMessage(MsgEventArgs message);
        /// <summary>
        /// Called by InitNewSession on each start or restart; the returned session is stored before
        /// Begin runs, so it must be usable before it has any subjects.
        /// </summary>
        protected abstract SessionT CreateSession(SubjectStyle style, int sessionId);

        /// <summary>
        /// Delegates to the shared converter, so it depends on that MEF part having been
        /// constructed; until then Instance is null.
        /// </summary>
        public Domain ConvertSubjectToDomain(Subject subject)
        {
            return RoutingSubjectToDomainConverter.Instance.ConvertToDomain(subject);
        }

        #endregion

        #region Methods - Protected
        /// <summary>
        /// Returns false without any message when the id was never started or has been stopped;
        /// only an id mapped to a null session also traces an error and sends the client an error
        /// hint.
        /// </summary>
        protected bool TryGetSession(int sessionId, out SessionT session)
        {
            if (!CurrentSessions.TryGetValue(sessionId, out session))
            {
                return false;
            }

            if (session is null)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Service has no current session.");
                SendMessage(new ErrorMsgEventArgs(
                    "Service has no current session.", MsgAssignerArgs.StatusMessageDuration.HintFeedback));
                return false;
            }

            return true;
        }

        #endregion

        #region Declarations - Protected

        /// <summary>
        /// Live sessions by id. An entry exists from InitNewSession until EndSession, even when
        /// Begin failed.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int, SessionT> currentSessions = new System.Collections.Generic.Dictionary<int, SessionT>();

        /// <summary>
        /// Subjects last passed to StartSession for each id, kept after a session ends so
        /// RestartSession can rebuild it; only StopSession removes them.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int, SubjectCollection> subjects = new System.Collections.Generic.Dictionary<int, SubjectCollection>();

        System.Collections.Generic.Dictionary<int, SessionT> CurrentSessions => currentSessions;

        System.Collections.Generic.Dictionary<int, SubjectCollection> Subjects => subjects;

        #endregion

        /// <summary>
        /// Replaces any session already running under sessionId, so calling it twice with the same
        /// id ends and disposes the first session before the second begins.
        /// </summary>
        public bool StartSession(SubjectCollection subjects, int sessionId)
        {
            lock (sessionsLock)
            {
                EndSession(sessionId);
                Subjects[sessionId] = subjects;
                InitNewSession(sessionId);
                // A session whose Begin fails is still stored and traced, and the result reports
                // that failure.
                return CurrentSessions.TryGetValue(sessionId, out var session) && session.HasInputSubjects;
            }
        }

        /// <summary>
        /// Ends the session and forgets its subjects, so a later RestartSession for this id returns
        /// false; unknown ids are ignored.
        /// </summary>
        public void StopSession(int sessionId)
        {
            lock (sessionsLock)
            {
                EndSession(sessionId);
                Subjects.Remove(sessionId);
            }
        }

        /// <summary>
        /// Rebuilds a session from the subjects stored by the last StartSession, even if that
        /// session was already ended. Returns false only when no subjects are stored, and true even
        /// when the new session's Begin fails.
        /// </summary>
        public bool RestartSession(int sessionId)
        {
            lock (sessionsLock)
            {
                if (!Subjects.ContainsKey(sessionId))
                {
                    return false;
                }

                EndSession(sessionId);
                InitNewSession(sessionId);
                return true;
            }
        }

        #region Methods - Private
        /// <summary>
        /// Order matters: the session is stored before Begin, so a failed Begin still leaves an
        /// entry that EndSession will end and dispose. OnSessionCreated runs before Begin, while
        /// OnSessionBegun runs only after Begin succeeds.
        /// </summary>
        private void InitNewSession(int sessionId)
        {
            if (!Subjects.TryGetValue(sessionId, out var sessionSubjects))
            {
                throw new System.InvalidOperationException("New session can not be initialised because no subjects are specified");
            }

            var session = CreateSession(sessionSubjects.Style, sessionId);
            CurrentSessions[sessionId] = session;

            OnSessionCreated(session);

            if (!session.Begin(sessionSubjects))
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "InitNewSession failed: session failed to begin");
                return;
            }

            OnSessionBegun(session);
        }

        private void EndAllSessions()
        {
            // Keys are copied first because EndSession removes entries, and removing from a
            // Dictionary while enumerating its keys would throw.
            foreach (int sessionId in new System.Collections.Generic.List<int>(CurrentSessions.Keys))
            {
                EndSession(sessionId);
            }
        }

        /// <summary>
        /// OnSessionEnding sees the session while it is still registered; it is then removed before
        /// End and Dispose, so a lookup during teardown no longer finds it.
        /// </summary>
        private void EndSession(int sessionId)
        {
            if (!CurrentSessions.TryGetValue(sessionId, out var session))
            {
                return;
            }

            OnSessionEnding(session);
            CurrentSessions.Remove(sessionId);
            session.End();
            session.Dispose();
        }

        /// <summary>
        /// Hook called right after the session is stored, before it has any subjects.
        /// </summary>
        protected virtual void OnSessionCreated(SessionT session)
        {
        }

        /// <summary>
        /// Hook called only when Begin returned true.
        /// </summary>
        protected virtual void OnSessionBegun(SessionT session)
        {
        }

        /// <summary>
        /// Hook called before the session is removed, ended and disposed, including when the
        /// service itself is disposed.
        /// </summary>
        protected virtual void OnSessionEnding(SessionT session)
        {
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Sessions are ended only on explicit disposal; the finally block disposes the base class
        /// even when ending a session throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    EndAllSessions();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion
    }

    /// <summary>
    /// Holds one session's input subjects and the subject-to-domain map built from them. Begin
    /// fills both and End and Dispose clear them, all under syncRoot, which MappedSubjects also
    /// takes.
    /// </summary>
    internal abstract class RoutingServiceSession : DisposableObject
    {
        #region Constructors

        internal RoutingServiceSession(ISessionContext sessionContext, int id, SubjectsToDomainsMapper subjectsMapper)
        {
            PriroraAssert.Assert(sessionContext != null, "sessionContext != null");
            PriroraAssert.Assert(subjectsMapper != null, "subjectsMapper != null");

            // The trace source is copied so TraceSource stays usable after Dispose clears Context.
            traceSource = sessionContext.Trace;

            Context = sessionContext;
            Id = id;
            SubjectsMapper = subjectsMapper;
        }

        #endregion

        #region Methods - Public

        /// <summary>
        /// Identifies if domains where provided to StartSession().
        /// </summary>
        internal bool HasInputSubjects => InputSubjects != null;

        #endregion

        #region Methods - Protected

        private SubjectsToDomainsMapper SubjectsMapper
        {
            get
            {
                return subjectsMapper;
            }

            set
            {
                subjectsMapper = value;
            }
        }

        /// <summary>
        /// Subject that were supplied when starting service.
        /// </summary>
        protected SubjectCollection InputSubjects
        {
            get
            {
                return inputSubjects;
            }

            private set
            {
                inputSubjects = value;
            }
        }

        /// <summary>
        /// Subjects to domains mapping generated when starting service
        /// </summary>
        protected SubjectDomainMap SubjectDomainMap
        {
            get
            {
                return subjectDomainMap;
            }

            private set
            {
                subjectDomainMap = value;
            }
        }
        #endregion

        #region Declarations - Private

        readonly SeverityTraceSource traceSource;
        /// <summary>
        /// Protected so derived sessions can lock on the same object as Begin, End and
        /// MappedSubjects.
        /// </summary>
        protected object syncRoot = new object();
        #endregion

        #region Methods - Properties

        /// <summary>
        /// Builds a fresh SubjectCollection on each read: null when the session has no input
        /// subjects, Empty when the map's Subjects is null, and a single Subject.None when no map
        /// exists. The subdomain count comes from CountSubDomains, or 0 when there is no domains
        /// manager, and the fully-routed flag comes from HasFullyRoutedDomain, both using the input
        /// collection's IO style.
        /// </summary>
        internal SubjectCollection MappedSubjects
        {
            get
            {
                lock (syncRoot)
                {
                    if (!HasInputSubjects)
                    {
                        return null;
                    }

                    // SubjectDomainMap can be null here when the mapper returned null during
                    // Begin, because Begin still sets InputSubjects.
                    var subjects = SubjectDomainMap != null
                                ? SubjectDomainMap.Subjects
                                : new[] { Subject.None };
                    if (subjects is null)
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, "get_MappedSubjects: subjects is null");
                        return SubjectCollection.Empty;
                    }

                    var domainsManager = NetManager.Instance.Domains;
                    // With a null map CountSubDomains returns 0, so the Subject.None case reports
                    // zero subdomains.
                    ushort subjectCount = domainsManager?.CountSubDomains(SubjectDomainMap) ?? 0;
                    bool isFullyRouted = HasFullyRoutedDomain(SubjectDomainMap, InputSubjects.IOStyle);
                    return new SubjectCollection(subjects, InputSubjects.IOStyle, InputSubjects.Style, subjectCount, isFullyRouted);
                }
            }
        }

        protected SeverityTraceSource TraceSource => traceSource;
        public ISessionContext Context
        {
            get
            {
                return context;
            }

            private set
            {
                context = value;
            }
        }

        public int Id
        {
            get
            {
                return id;
            }

            private set
            {
                id = value;
            }
        }
        #endregion

        #region Methods - Private Static

        /// <summary>
        /// Only output-style sessions can be fully routed. The session counts as fully routed as
        /// soon as one mapped domain passes, either through the AttachComponent check applied with
        /// IsDomainRouted to its subdomains or, for a domain with no subdomains, through
        /// IsDomainRouted on the domain itself. Subjects without a domain are skipped.
        /// </summary>
        static bool HasFullyRoutedDomain(SubjectDomainMap subjectDomainMap, RoutingAssignerArgs.IoStyle ioStyle)
        {
            if (ioStyle != RoutingAssignerArgs.IoStyle.Output)
            {
                return false;
            }

            var subjects = subjectDomainMap?.Subjects;
            if (subjects is null)
            {
                return false;
            }

            foreach (var subject in subjects)
            {
                var domain = subjectDomainMap.GetDomain(subject);
                if (domain is null)
                {
                    continue;
                }

                var subDomains = NetManager.Instance.Domains.GetSubDomains(
                    domain.Address, RoutingAssignerArgs.IoStyle.Unknown, Signals.None);
                if (MemoryQueueDirectoryManager.AttachComponent(subDomains, IsDomainRouted))
                {
                    return true;
                }

                if (subDomains.Length == 0 && IsDomainRouted(domain))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A domain is routed when it has at least as many routed addresses as its summing count.
        /// Non-summing domains have a threshold of 0 and always pass. A summing domain with
        /// SummingCount 2 and one routed address fails, and passes once it has two. A null address
        /// array counts as 0.
        /// </summary>
        static bool IsDomainRouted(Domain domain)
        {
            uint summingCount = 0;
            if (domain is ISumsSignals summing)
            {
                summingCount = summing.SummingCount;
            }

            return (RouteDatabase.Instance.GetRoutedAddresses(domain.Address)?.Length ?? 0) >= summingCount;
        }
        #endregion

        #region Methods - Public, Instance

        /// <summary>
        /// Rejects the whole collection if any subject is null, leaving state unchanged, so
        /// HasInputSubjects stays false and StartSession reports failure. On success it returns
        /// true whatever the mapper produced, including a null map.
        /// </summary>
        public virtual bool Begin(SubjectCollection subjects)
        {
            PriroraAssert.Assert(subjects != null, "subjects != null");

            foreach (var subject in subjects)
            {
                if (subject is null)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "Session.Begin: one or more provided subjects is null");
                    return false;
                }
            }

            lock (syncRoot)
            {
                InputSubjects = subjects;
                SubjectDomainMap = SubjectsMapper.MapSubjectsToDomains(subjects);
                return true;
            }
        }

        /// <summary>
        /// Clears both values under the lock, after which MappedSubjects returns null and
        /// HasInputSubjects is false; calling it again changes nothing.
        /// </summary>
        public virtual void End()
        {
            lock (syncRoot)
            {
                InputSubjects = null;
                SubjectDomainMap = null;
            }
        }
        #endregion

        #region Declarations - Private

        private ISessionContext context;
        private int id;
        private SubjectsToDomainsMapper subjectsMapper;
        private SubjectCollection inputSubjects;
        #endregion

        private SubjectDomainMap subjectDomainMap;

        #region IDisposable Members

        /// <summary>
        /// Drops every reference, including Context and the mapper, while holding the lock; base
        /// disposal sits in finally so it runs regardless.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            lock (syncRoot)
            {
                try
                {
                    InputSubjects = null;
                    SubjectDomainMap = null;
                    Context = null;
                    SubjectsMapper = null;
                }
                finally
                {
                    base.Dispose(canDisposeManagedResources);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Used for the Queued style: maps each subject on its own through the session context's
    /// converter.
    /// </summary>
    internal sealed class ArbitrarySubjectsToDomainsMapper : SubjectsToDomainsMapper
    {
        public ArbitrarySubjectsToDomainsMapper(ISessionContext context)
        {
            PriroraAssert.Assert(context != null, "context is null");

            this.context = context;
        }

        #region Methods - Public, Instance

        /// <summary>
        /// Null input gives a warning and a null map, and an empty collection gives
        /// SubjectDomainMap.Empty. Otherwise subjects that convert to no domain are dropped, so
        /// three subjects of which one has no domain produce a map with two pairs. The subjects
        /// iterated come from CloneSubjects rather than the collection itself.
        /// </summary>
        public override SubjectDomainMap MapSubjectsToDomains(SubjectCollection subjectCollection)
        {
            if (subjectCollection is null)
            {
                context.Trace.TraceEvent(
                    TraceEventType.Warning, 0, 
                    "{0} Provided collection of subjects is invalid", 
                    "ArbitrarySubjectsToDomainsMapper.ValidateSubjects");
                return null;
            }

            if (subjectCollection.Count == 0)
            {
                context.Trace.TraceEvent(
                    TraceEventType.Information, 0, 
                    "{0} Provided collection of subjects is empty", 
                    "ArbitrarySubjectsToDomainsMapper.ValidateSubjects");
                return SubjectDomainMap.Empty;
            }

            var subjects = subjectCollection.CloneSubjects();
            var pairs = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<Subject, Domain>>(subjectCollection.Count);

            foreach (var subject in subjects)
            {
                var domain = context.ConvertSubjectToDomain(subject);
                if (domain != null)
                {
                    pairs.Add(new System.Collections.Generic.KeyValuePair<Subject, Domain>(subject, domain));
                }
            }

            return new SubjectDomainMap(pairs);
        }

        #endregion

        private readonly ISessionContext context;
    }

    internal static class DomainsManagerExtensions
    {
        /// <summary>
        /// Counts each mapped domain as its number of subdomains, or as 1 when it has none, so
        /// domains with 3 and 0 subdomains give 4. A null map gives 0. In an unchecked context the
        /// ushort total wraps past 65535.
        /// </summary>
        public static ushort CountSubDomains(this DomainsManager domainsManager, SubjectDomainMap subjectDomainMap)
        {
            if (subjectDomainMap is null)
            {
                return 0;
            }

            ushort count = 0;
            foreach (var domain in subjectDomainMap.Domains)
            {
                var subDomains = domainsManager.GetSubDomains(domain.Address, RoutingAssignerArgs.IoStyle.Unknown, Signals.None);
                count += (ushort)(subDomains.Length != 0 ? subDomains.Length : 1);
            }

            return count;
        }
    }

    internal static class SubjectStyleExtensions
    {
        #region Methods - Public

        /// <summary>
        /// Picks the mapper for a session style: Simple, Range and Queued each get their own
        /// mapper, Unknown throws InvalidOperationException, and any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static SubjectsToDomainsMapper CreateSubjectsMapper(this SubjectStyle style, ISessionContext context)
        {
            PriroraAssert.Assert(context != null, "context is null");

            switch (style)
            {
                case SubjectStyle.Unknown:
                    throw new System.InvalidOperationException("Style of routing must be specified.");

                case SubjectStyle.Simple:
                    return new SingleSubjectToDomainsMapper(context);

                case SubjectStyle.Range:
                    return new SubjectRangeToDomainsMapper(context);

                case SubjectStyle.Queued:
                    return new ArbitrarySubjectsToDomainsMapper(context);
            }

            throw new System.ArgumentOutOfRangeException();
        }

        #endregion
    }

    /// <summary>
    /// Shared MEF part, exported both under its own type and as a bootstrap component, so
    /// composition creates the single Instance that every session's conversions use.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export][Export(typeof(IServerBootstrapComponent))]
    internal sealed class RoutingSubjectToDomainConverter : ServerBootstrapComponent
    {
        #region Constructors

        /// <summary>
        /// Sets the static Instance as soon as it is constructed, asserting that none existed, then
        /// lets each registrar add converters to the source and destination registries.
        /// </summary>
        [ImportingConstructor]
        private RoutingSubjectToDomainConverter([ImportMany]
            System.Collections.Generic.IEnumerable<IRegistersSubjectToDomainConverters> registrars)
        {
            PriroraAssert.Assert(Instance == null, "Instance == null");

            Instance = this;

            foreach (var registrar in registrars)
            {
                registrar.RegisterSourceConverters(sourceConverters);
                registrar.RegisterDestConverters(destConverters);
            }
        }

        #endregion

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("RoutingSubjectToDomainConverter");

        #region Methods - Public, Static
        public static RoutingSubjectToDomainConverter Instance
        {
            get
            {
                return instance;
            }

            private set
            {
                instance = value;
            }
        }
        #endregion

        #region Methods - Public, Instance

        /// <summary>
        /// Read from CoreComponentsImporter on each access rather than stored.
        /// </summary>
        public DomainsManager DomainsManager => CoreComponentsImporter.DomainsManager;

        /// <summary>
        /// RoutingSubject is tested first, so a subject of both kinds takes the converter path.
        /// Subjects of neither kind map to null, which ArbitrarySubjectsToDomainsMapper then drops.
        /// </summary>
        public Domain ConvertToDomain(Subject subject)
        {
            PriroraAssert.Assert(subject != null, "subject != null");

            if (subject is RoutingSubject routingSubject)
            {
                return ConvertRoutingSubject(routingSubject);
            }

            if (subject is AddressedSubject addressedSubject)
            {
                return ConvertAddressedSubject(addressedSubject);
            }

            return null;
        }
        #endregion

        #region Methods - Private

        /// <summary>
        /// A missing converter for the IO style and regularity yields null. The found domain is
        /// traced even when the converter itself returned null.
        /// </summary>
        private Domain ConvertRoutingSubject(RoutingSubject routingSubject)
        {
            PriroraAssert.Assert(routingSubject != null, "routingSubject != null");

            var converter = GetConverter(routingSubject.Regularity, routingSubject.IOStyle);
            if (converter is null)
            {
                return null;
            }

            var domain = converter(routingSubject);
            trace.TraceEvent(TraceEventType.Verbose, 0,
            "Found domain \"{0}\" associated with \"{1}\"", domain, routingSubject);

            return domain;
        }

        /// <summary>
        /// Input subjects use the source registry and Output subjects the destination registry.
        /// Unknown has no converter, and any other IO style value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private ConvertRoutingSubjectToDomain GetConverter(AssignerRegularity regularity, RoutingAssignerArgs.IoStyle ioStyle)
        {
            switch (ioStyle)
            {
                case RoutingAssignerArgs.IoStyle.Unknown:
                    return null;

                case RoutingAssignerArgs.IoStyle.Input:
                    return sourceConverters.GetConverter(regularity);

                case RoutingAssignerArgs.IoStyle.Output:
                    return destConverters.GetConverter(regularity);
            }

            throw new System.ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Looks the address up directly in the domains manager, with no converter registry
        /// involved.
        /// </summary>
        private Domain ConvertAddressedSubject(AddressedSubject addressedSubject)
        {
            PriroraAssert.Assert(addressedSubject != null, "addressedSubject != null");

            return DomainsManager.GetDomain(addressedSubject.Address);
        }
        #endregion

        #region Declarations
        private static RoutingSubjectToDomainConverter instance;

        private readonly ConverterRegistry<AssignerRegularity> sourceConverters = new ConverterRegistry<AssignerRegularity>();
        private readonly ConverterRegistry<AssignerRegularity> destConverters = new ConverterRegistry<AssignerRegularity>();
        #endregion
    }

    /// <summary>
    /// One instance per client session with one call at a time; every session uses
    /// AutoRoutingSubjectsToDomainsMapper whatever its style.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Single)]
    internal sealed class AutoRoutingService : RoutingService, IAutoRoutingService
    {
        public AutoRoutingService() : base("AutoRoutingService", trace)
        {
        }

        #region Constants - Private

        readonly static SeverityTraceSource trace = new SeverityTraceSource("AutoRoutingService");
        #endregion

        #region Methods - Protected
        protected override AssemblyEditorDirectoryManager CreateSession(SubjectStyle style, int sessionId)
        {
            return new AssemblyEditorDirectoryManager(this, sessionId, new AutoRoutingSubjectsToDomainsMapper(this));
        }
        #endregion

        #region IAutoRoutingService Members

        /// <summary>
        /// Unknown session ids are ignored silently. A null routing behaviour is passed, unlike
        /// MakeRoutes, which always supplies one.
        /// </summary>
        public void MakeAutoRoute(Address[] addresses, int sessionId)
        {
            if (TryGetSession(sessionId, out var session))
            {
                session.SelectWindowAndReplaceDomain(addresses, null);
            }
        }
        #endregion

        #region Nested types

        [Export(typeof(IDescribesService))]
        class Descriptor : ServiceDescriptor<AutoRoutingService, IAutoRoutingService>
        { }

        #endregion
    }

    /// <summary>
    /// Also per-session with one call at a time, so mostRecentAddresses belongs to one client
    /// session and is touched by only one call at a time.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Single)]
    internal sealed class ManualRoutingService :
        RoutingService,
        IManualRoutingService
    {
        public ManualRoutingService() : base("ManualRoutingService", trace)
        {
            mostRecentAddresses = new System.Collections.Generic.Dictionary<Signals, Address[]>();
        }

        #region Constants - Private

        readonly static SeverityTraceSource trace = new SeverityTraceSource("ManualRoutingService");
        #endregion

        #region Methods - Protected
        /// <summary>
        /// Chooses the mapper from the session's style through CreateSubjectsMapper, so an Unknown
        /// style makes StartSession throw.
        /// </summary>
        protected override AssemblyEditorDirectoryManager CreateSession(SubjectStyle style, int sessionId)
        {
            return new AssemblyEditorDirectoryManager(this, sessionId, SubjectStyleExtensions.CreateSubjectsMapper(style, this));
        }
        #endregion

        #region IManualRoutingService Members

        /// <summary>
        /// replace selects ReplaceMode.Replace, otherwise CaptureMostRecent, always with
        /// DefaultFailurePolicy. Only a successful routing call records the addresses for
        /// MakeRoutesToMostRecentAddresses, and an unknown session returns false.
        /// </summary>
        public bool MakeRoutes(Address[] addresses, bool replace, int operationId, bool makeAffinityRoute, int sessionId)
        {
            if (TryGetSession(sessionId, out var session))
            {
                var routed = session.SelectWindowAndReplaceDomain(addresses, new RoutingBehaviour(
                    DefaultFailurePolicy, replace ? ReplaceMode.Replace : ReplaceMode.CaptureMostRecent,
                    makeAffinityRoute));
                if (routed)
                {
                    RememberAddresses(addresses);
                }

                return routed;
            }

            return false;
        }

        /// <summary>
        /// Replays the addresses last routed for the signals carried by the first mapped subject's
        /// domain, with replace and affinity both off. Returns false when the session is unknown,
        /// has no mapped subjects, the domain is missing or carries no signals, or nothing was
        /// recorded for those signals.
        /// </summary>
        public bool MakeRoutesToMostRecentAddresses(int operationId, int sessionId)
        {
            if (TryGetSession(sessionId, out var session))
            {
                // MappedSubjects is null once the session has ended, in which case there is
                // nothing to route.
                var mappedSubjects = session.MappedSubjects;
                if (mappedSubjects is null || mappedSubjects.Count == 0)
                {
                    return false;
                }

                // Only the first subject decides which recorded addresses are used.
                var subject = mappedSubjects.CloneSubjects()[0];
                var domain = RoutingSubjectToDomainConverter.Instance.ConvertToDomain(subject);

                if (domain is null)
                {
                    return false;
                }

                var carrier = domain as ICarriesSignals;
                if (carrier != null)
                {
                    var signals = carrier.CarriedSignals;
                    if (mostRecentAddresses.TryGetValue(signals, out var addresses))
                    {
                        return MakeRoutes(addresses, false, operationId, false, sessionId);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// This and the other two unmake calls do nothing when the session id is unknown and report
        /// no result.
        /// </summary>
        public void UnmakeAllSubjectRoutes(int sessionId)
        {
            if (TryGetSession(sessionId, out var session))
            {
                session.SaveBookmarkAndReplaceDomain();
            }
        }

        public void UnmakeSubjectRoutes(Address[] addresses, bool unmakeAffinityRoutes, int sessionId)
        {
            if (TryGetSession(sessionId, out var session))
            {
                session.OpenComponentAndReplaceDomain(addresses, unmakeAffinityRoutes);
            }
        }

        public void UnmakeRoutes(Address[] addresses, int sessionId)
        {
            if (TryGetSession(sessionId, out var session))
            {
                session.GenerateConfigAndReplaceDomain(addresses);
            }
        }
        #endregion

        /// <summary>
        /// Keys the addresses by the signals of the first address only. An empty array, or a first
        /// address with Signals.None, records nothing, and a later success for the same signals
        /// overwrites the entry.
        /// </summary>
        private void RememberAddresses(Address[] addresses)
        {
            if (addresses.Length == 0)
            {
                return;
            }

            var signals = addresses[0].SignalOfAddress();
            if (signals != Signals.None)
            {
                mostRecentAddresses[signals] = addresses;
            }
        }

        readonly System.Collections.Generic.Dictionary<Signals, Address[]> mostRecentAddresses;
        const FailurePolicy DefaultFailurePolicy = FailurePolicy.ShowDialogMessage;

        #region Nested types

        [Export(typeof(IDescribesService))]
        class Descriptor : ServiceDescriptor<ManualRoutingService, IManualRoutingService>
        { }

        #endregion
    }

    /// <summary>
    /// Binds the base to AssemblyEditorDirectoryManager sessions and the IRoutingServiceCallback
    /// contract, which the manual and auto services both use.
    /// </summary>
    internal abstract class RoutingService :
        RoutingServiceBase<AssemblyEditorDirectoryManager, IRoutingServiceCallback>,
        IRoutingService
    {
        protected RoutingService(string name, SeverityTraceSource trace)
            : base(name, trace)
        {
        }

        /// <summary>
        /// Hands MakeAnnouncement an action that calls ProcessMessage on the callback with this
        /// message.
        /// </summary>
        public override void SendMessage(MsgEventArgs message)
        {
            MakeAnnouncement(t => t.ProcessMessage(message));
        }
    }
}

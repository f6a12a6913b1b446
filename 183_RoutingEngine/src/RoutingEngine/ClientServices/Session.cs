/*
 * Holds a session's input subjects and their subject-to-domain map, and derives from them a
 * collection of mapped subjects with a routing prefix and a huge-unit flag. The owning service
 * registers the session and then calls Begin, which stores the subjects and maps them. On teardown
 * the service calls End and then Dispose. Begin, End, Dispose and MappedSubjects all take
 * _syncLock around the subjects and the map, so MappedSubjects sees either both values set by one
 * Begin or both cleared.
 */
namespace RoutingEngine.ClientServices {
    using System.Diagnostics;
    using PRIRORA.Routing.Remote;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using PRIRORA.RoutingEngine.ClientServices;
    using PRIRORA.RoutingEngine.ClientServices.Subjects;
    using PRIRORA.SolraLor;

    /// <summary>
    ///     IO-Net-related session for adapter service
    /// </summary>
    internal abstract class Session : DisposableObject {
        internal Session(ISessionContext context, int id, SubjectsToDomainsMapper subjectsMapper) {
            PriroraAssert.Assert(context != null, "sessionContext != null");
            PriroraAssert.Assert(subjectsMapper != null, "subjectsMapper != null");

            TraceSource = context.Trace;
            Context = context;
            Id = id;
            SubjectsMapper = subjectsMapper;
        }

        protected SeverityTraceSource TraceSource { get; }

        public ISessionContext Context { get; private set; }
        public int Id { get; private set; }

        /// <summary>
        /// Guards InputSubjects and SubjectDomainMap. It is protected so that derived sessions can
        /// use the same lock.
        /// </summary>
        protected object _syncLock = new object();
        private SubjectsToDomainsMapper SubjectsMapper { get; set; }
        protected SubjectCollection InputSubjects { get; private set; }
        protected SubjectDomainMap SubjectDomainMap { get; private set; }
        internal bool HasInputSubjects => InputSubjects != null;

        internal SubjectCollection MappedSubjects {
            get {
                lock (_syncLock) {
                    // Before Begin, or after End or Dispose, there is nothing to map, so null is
                    // returned.
                    if (!HasInputSubjects)
                        return null;

                    var map = SubjectDomainMap;
                    // With a map, only the subjects that resolved to domains are reported. Without
                    // one, the input subjects are used as they are.
                    var subjects = map != null ? map.Subjects : InputSubjects?.ToArray() ?? new[] { Subject.None };
                    if (subjects == null) {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, "get_MappedSubjects: subjects is null");
                        return SubjectCollection.Empty;
                    }

                    var domains = NetManager.Instance.Domains;
                    // With no domain list or no map, the prefix is zero.
                    var prefix = domains != null && map != null ? ViewResolverActivityQueue.FindStore(domains, map) : (ushort)0;
                    // The flag depends on the map and the input IO style. A null map gives false.
                    var hugeUnit = map != null && map.IsAddHugeUnitPrefix(InputSubjects.IOStyle);
                    return new SubjectCollection(subjects, InputSubjects.IOStyle, InputSubjects.Style, prefix, hugeUnit);
                }
            }
        }

        /// <summary>
        ///     Determines if the input subjects are proper.
        /// </summary>
        /// <param name="subjects">Collection of input subjects to assign for the session.</param>
        public virtual bool Begin(SubjectCollection subjects) {
            PriroraAssert.Assert(subjects != null, "subjects != null");

            // Every subject is checked before anything is stored, so a null subject returns false
            // and leaves the earlier subjects and map untouched.
            foreach (var subject in subjects) {
                if (subject == null) {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "Session.Begin: one or more provided subjects is null");
                    return false;
                }
            }

            lock (_syncLock) {
                InputSubjects = subjects;
                // Mapping runs inside the lock, so the stored subjects and their map are replaced
                // together.
                SubjectDomainMap = SubjectsMapper.MapSubjectsToDomains(subjects);
                return true;
            }
        }

        /// <summary>
        ///     Cleans up all the inner members of the context.
        /// </summary>
        public virtual void End() {
            lock (_syncLock) {
                InputSubjects = null;
                SubjectDomainMap = null;
            }
        }

        /// <param name="canDisposeManagedResources">Whether the member variables can be disposed/destroyed, or just set to null.</param>
        protected override void Dispose(bool canDisposeManagedResources) {
            // Unlike End, this also drops the context and mapper references. The finally makes
            // base disposal run even if clearing throws.
            lock (_syncLock) {
                try {
                    InputSubjects = null;
                    SubjectDomainMap = null;
                    Context = null;
                    SubjectsMapper = null;
                } finally {
                    base.Dispose(canDisposeManagedResources);
                }
            }
        }
    }
}

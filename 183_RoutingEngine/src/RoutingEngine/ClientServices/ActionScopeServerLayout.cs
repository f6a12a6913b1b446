/*
 * Runs a client session over a set of input subjects, with the session steps written to the trace
 * source of the service it was built from. UpdateActivity stores the subjects and then calls the
 * abstract step that derived sessions implement. OrderCondition checks the subjects and hands them
 * to the subjects mapper. UncheckImage counts over the domains of the current subject-to-domain
 * map. Disposing with true clears the domain manager, the map and the mapper, so UncheckImage and
 * OrderCondition throw after that.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    public abstract class ActionScopeServerLayout : StubInfoServerLayout
    {
        private readonly TraceSource _traceSource;
        private DomainsManager _domainsManager;
        private DeviceEventArgsServerLayout _subjectDomainMap;
        private AssemblyAttributeServerLayout _subjectsMapper;
        private SubjectCollection _inputSubjects;

        /// <summary>
        /// Keeps the service's trace source and domain manager, so the session no longer reads them
        /// through the service.
        /// </summary>
        internal ActionScopeServerLayout(PaneListServerLayout service, AssemblyAttributeServerLayout mapper)
        {
            this._traceSource = service.colorLength;
            _domainsManager = service.AddPackage.UncheckMethod.Domains;
            SubjectsMapper = mapper;
        }

        internal TraceSource CleanAssistant
        {
            get { return this._traceSource; }
        }

        public AssemblyAttributeServerLayout SubjectsMapper
        {
            get { return this._subjectsMapper; }
            private set { this._subjectsMapper = value; }
        }

        protected SubjectCollection InputSubjects
        {
            get { return this._inputSubjects; }
            private set { this._inputSubjects = value; }
        }

        protected abstract bool DisposeMenuItem();

        /// <summary>
        /// The subjects are stored before the abstract step runs, so derived code can read them
        /// through InputSubjects. The stop event is traced in the finally block, so it is written
        /// even when that step throws.
        /// </summary>
        public virtual bool UpdateActivity(SubjectCollection subjects)
        {
            this.CleanAssistant.TraceEvent(TraceEventType.Start, 0, "{0}({1})", "Session.Begin", subjects);
            try
            {
                this.InputSubjects = subjects;
                return this.DisposeMenuItem();
            }
            finally
            {
                this.CleanAssistant.TraceEvent(TraceEventType.Stop, 0, "{0}({1})", "Session.Begin", subjects);
            }
        }

        public virtual void TestDomain()
        {
            this.CleanAssistant.TraceEvent(TraceEventType.Information, 0, "Session.End");
        }

        /// <summary>
        /// Each domain in the map counts its sub-domains, or 1 when it has none. For example,
        /// domains with 0, 2 and 4 sub-domains give 1 + 2 + 4 = 7. With no map set the result is 0,
        /// and the sum is cast to ushort.
        /// </summary>
        public ushort UncheckImage()
        {
            if (_domainsManager == null)
            {
                throw new InvalidOperationException("Session has means of looking-up domains.");
            }

            var hook = this._subjectDomainMap;
            return hook == null ? (ushort) 0 : (ushort) hook.QuoteReference.Aggregate(0, (count, domain) => {
                var subDomains = this._domainsManager.GetSubDomains(domain.Address, IoStyle.Nonspecific, 0);
                return count + (subDomains.Length == 0 ? 1 : subDomains.Length);
            });
        }

        /// <summary>
        /// A null collection, or one that holds any null subject, gives a warning and a null result
        /// instead of an exception. A missing mapper throws.
        /// </summary>
        internal DeviceEventArgsServerLayout OrderCondition(SubjectCollection subjects)
        {
            this.CleanAssistant.TraceEvent(TraceEventType.Information, 0, "Session.MapSubjectsToDomains");
            if (subjects == null || subjects.Any(ActionScopeServerLayout.BatchBuildCommand))
            {
                this.CleanAssistant.TraceEvent(TraceEventType.Warning, 0, "{0}: subjects are invalid", "Session.MapSubjectsToDomains");
                return null;
            }

            var mapper = this.SubjectsMapper;
            if (mapper == null)
            {
                throw new InvalidOperationException("No subjects mapper available");
            }

            return mapper.OrderCondition(subjects);

        }

        public DeviceEventArgsServerLayout SubjectDomainMap
        {
            get { return this._subjectDomainMap; }
            protected set { this._subjectDomainMap = value; }
        }

        /// <summary>
        /// The base cleanup runs in the finally block, so it still happens if clearing the
        /// references throws.
        /// </summary>
        protected override void ConnectProject(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    _domainsManager = null;
                    this.SubjectDomainMap = null;
                    this.SubjectsMapper = null;
                }
            }
            finally
            {
                base.ConnectProject(disposing);
            }
        }

        private static bool BatchBuildCommand(Subject subject)
        {
            return subject == null;
        }
    }
}

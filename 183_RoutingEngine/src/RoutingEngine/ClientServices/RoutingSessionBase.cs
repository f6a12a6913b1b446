using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices {
	/// <summary>
	/// Maintains whole routing session — all of the resources required to set up & maintain a client session.
	/// </summary>
	internal abstract class RoutingSessionBase : DisposableObject {
		private readonly SeverityTraceSource traceSource;
		private ISessionContext context;
		private int id;
		private SubjectsToDomainsMapper subjectsMapper;
		private SubjectCollection inputSubjects;
		private SubjectDomainMap subjectDomainMap;
		/// <summary>
		/// Guards InputSubjects and SubjectDomainMap, which Begin, End and MappedSubjects read and
		/// write together.
		/// </summary>
		protected object syncObject = new object();

        /// <summary>Initializes a new instance of the <see cref="RoutingSessionBase"/> class.</summary>
        /// <param name="sessionContext">The session context.</param>
        /// <param name="sessionId">The identifier of the session associated with this instance.</param>
        /// <param name="subjectsMapper">Converts the subject to routing engine objects when creating a session.</param>
        internal RoutingSessionBase(ISessionContext sessionContext, int sessionId,
			SubjectsToDomainsMapper subjectsMapper) {
			PriroraAssert.Assert(sessionContext != null, "sessionContext != null");
			PriroraAssert.Assert(subjectsMapper != null, "subjectsMapper != null");

			traceSource = sessionContext.Trace;
			Context = sessionContext;
			Id = sessionId;
			SubjectsMapper = subjectsMapper;
		}

		protected SeverityTraceSource TraceSource {
			get { return traceSource; }
		}

		/// <summary>
		/// Gets the client services context.
		/// </summary>
		public ISessionContext Context {
			get { return context; }
			private set { context = value; }
		}

		/// <summary>
		/// Gets the identifier of this session.
		/// </summary>
		public int Id {
			get { return id; }
			private set { id = value; }
		}

		private SubjectsToDomainsMapper SubjectsMapper {
			get { return subjectsMapper; }
			set { subjectsMapper = value; }
		}

		/// <summary>
		/// Gets the set of subjects for this session.
		/// </summary>
		protected SubjectCollection InputSubjects {
			get { return inputSubjects; }
			private set { inputSubjects = value; }
		}

		/// <summary>
		/// Gets the map of subjects.
		/// </summary>
		protected SubjectDomainMap SubjectDomainMap {
			get { return subjectDomainMap; }
			private set { subjectDomainMap = value; }
		}

		internal bool IsInitialized {
			// A session counts as initialized only between a successful Begin and the next End or
			// Dispose.
			get { return InputSubjects != null; }
		}

		/// <summary>
		/// Gets a <see cref="SubjectCollection"/> representing the subjects that the session is based on.
		/// </summary>
		/// <returns>The collection of subjects, returns <c>null</c> if a session is not initialized.</returns>
		internal SubjectCollection MappedSubjects {
			get {
				lock (syncObject) {
					if (!IsInitialized) {
                        return null;
                    }

					// Without a map the collection reports a single Subject.None rather than being
					// empty.
					Subject[] subjects = SubjectDomainMap != null
						? SubjectDomainMap.Subjects
						: new[] {Subject.None};

					if (subjects == null) {
						TraceSource.TraceEvent(TraceEventType.Error, 0, "get_MappedSubjects: subjects is null");
						return SubjectCollection.Empty;
					}

					DomainsManager domainsManager = NetManager.Instance.Domains;
					// Each mapped domain counts its subdomains, or counts as 1 when it has none;
					// without a domains manager the count is 0.
					ushort totalNumberAssociatedDomains = domainsManager == null ? (ushort) 0 : domainsManager.CountAssociatedDomains(SubjectDomainMap);

					bool atLeastOneSubdomainRouted = DetermineIfAtLeastOneSubdomainIsRouted(SubjectDomainMap, InputSubjects.IOStyle);

					return new SubjectCollection(subjects, InputSubjects.IOStyle, InputSubjects.Style, totalNumberAssociatedDomains,
						atLeastOneSubdomainRouted, GroupingMode.ByDomain);
				}
			}
		}

		// Determines if at least one of the specified subdomains has established routes.
		private static bool DetermineIfAtLeastOneSubdomainIsRouted(SubjectDomainMap subjectDomainMap, RoutingAssignerArgs.IoStyle ioStyle) {
			// Routed state is only worked out for destination-style sessions; any other style
			// always reports false.
			if (ioStyle != RoutingAssignerArgs.IoStyle.Egress) {
				return false;
			}
			
			Subject[] subjects = subjectDomainMap?.Subjects;
			if (subjects == null) {
				return false;
			}

			foreach (Subject subject in subjects) {
				Domain domain = subjectDomainMap.GetDomain(subject);
				if (domain == null) {
					continue;
				}

				DomainsManager domainsManager = NetManager.Instance.Domains;
				if (domainsManager == null) {
					return false;
				}

				Domain[] subDomains = domainsManager.GetSubDomains(domain.Address, RoutingAssignerArgs.IoStyle.Undecided, Signals.None);

                if (TreeNodeConverterEditorSerializer.ChangeProcess(subDomains, IsDomainRouted)) {
                    return true;
                }

                // A domain with no subdomains is judged on its own routes instead.
                if (subDomains.Length == 0 && IsDomainRouted(domain)) {
                    return true;
                }
            } // foreach subject

            return false;
		} // DetermineIfAtLeastOneSubdomainIsRouted()

		// Determines whether the domain has at least as many routed addresses as it sums signals.
		private static bool IsDomainRouted(Domain domain) {
			uint summingCount = 0;
			ISumsSignals summingDomain;
			if ((summingDomain = domain as ISumsSignals) != null) {
				summingCount = summingDomain.SummingCount;
			}

			// A domain that does not sum signals needs zero routed addresses, so it always counts
			// as routed; a domain summing 2 signals needs at least 2.
			return (RouteDatabase.Instance.GetRoutedAddresses(domain.Address)?.Length ?? 0) >= summingCount;
		}


		/// <summary>
		/// Handle the ability to start a new session. So far, every derived class calls this method at the end of their overridden version.
		/// </summary>
		/// <param name="subjects">A collection of subjects.</param>
		/// <returns><c>true</c> if the session is successfully established, <c>false</c> otherwise.</returns>
		public virtual bool Begin(SubjectCollection subjects) {
			PriroraAssert.Assert(subjects != null, "subjects != null");

			// Any null subject rejects the whole set before any state changes, so a failed Begin
			// leaves the previous subjects in place.
			foreach (Subject subject in subjects) {
				if (subject == null) {
					TraceSource.TraceEvent(TraceEventType.Error, 0,
						"Session.Begin: one or more provided subjects is null");
					return false;
				}
			}

			lock (syncObject) {
				InputSubjects = subjects;
				SubjectDomainMap = SubjectsMapper.MapSubjectsToDomains(subjects);
				return true;
			}
		}

		/// <summary>
		/// Handle a session shutdown. So far every derived class calls this method at the end of its overridden version.
		/// </summary>
		public virtual void End() {
			lock (syncObject) {
                        InputSubjects = null;
                        SubjectDomainMap = null;
            } 
        }

		protected override void Dispose(bool canDisposeManagedResources) {
			lock (syncObject) {
				try {
                    InputSubjects = null;
                    SubjectDomainMap = null;
                    Context = null;
                    SubjectsMapper = null;
                }
                finally {
					base.Dispose(canDisposeManagedResources);
				}
			}
		}
	}
}

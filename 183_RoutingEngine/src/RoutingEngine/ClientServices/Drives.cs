/*
 * Provides iteration helpers, conversion of routing domains into query results, and a per-id
 * client session service whose sessions map subject collections to domains. StartSession stores a
 * subject collection under a session id, ends any session already using that id, builds a new
 * session through the subclass's CreateSession and calls its Begin. Begin hands the subjects to a
 * SubjectsToDomainsMapper; ArbitrarySubjectsToDomainsMapper converts each subject through the
 * owning service's ConvertSubjectToDomain. MappedSubjects later rebuilds a SubjectCollection from
 * the stored map. The service's two dictionaries are changed under one lock, and each session
 * guards its own state with its own lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
	/// <summary>
	/// Hand-written LINQ-like helpers; each walks the sequence with foreach and stops at the first
	/// element that decides the answer.
	/// </summary>
	internal static class EnumerableExtensions
	{
		// Methods
		public static bool HasAny<T>(this IEnumerable<T> source)
		{
			// The loop body returns on the first element, so only one element is ever pulled from
			// the sequence.
			foreach(T current in source)
			{
				return true;
			}
			return false;
		}

		public static bool HasAny<T>(this IEnumerable<T> source, Predicate<T> predicate)
		{
			foreach(T current in source)
			{
				if(predicate(current))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// An empty sequence yields true, because the loop never runs.
		/// </summary>
		public static bool AllMatch<T>(this IEnumerable<T> source, Predicate<T> predicate)
		{
			foreach(T current in source)
			{
				if(!predicate(current))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Elements equal to default(T) are skipped, so for an int sequence {0, 5} the result is 5,
		/// not 0; an empty or all-default sequence gives default(T).
		/// </summary>
		public static T FirstItemOrDefault<T>(this IEnumerable<T> source)
		{
			foreach(T current in source)
			{
				if(!current.Equals(default(T)))
				{
					return current;
				}
			}
			return default(T);
		}

		/// <summary>
		/// Like the overload above, default-valued elements are passed over before the predicate is
		/// even called.
		/// </summary>
		public static T FirstItemOrDefault<T>(this IEnumerable<T> source, Predicate<T> predicate)
		{
			foreach(T current in source)
			{
				if(!current.Equals(default(T)) && predicate(current))
				{
					return current;
				}
			}
			return default(T);
		}

		/// <summary>
		/// Unlike the other helpers, this overload does not skip default values, so {5, 0} returns
		/// 0.
		/// </summary>
		public static T LastItemOrDefault<T>(this IEnumerable<T> source)
		{
			T result = default(T);
			foreach(T current in source)
			{
				result = current;
			}
			return result;
		}

		/// <summary>
		/// Keeps overwriting the result, so it returns the last non-default element that matches,
		/// or default(T) when none does.
		/// </summary>
		public static T LastItemOrDefault<T>(this IEnumerable<T> source, Predicate<T> predicate)
		{
			T result = default(T);
			foreach(T current in source)
			{
				if(!current.Equals(default(T)) && predicate(current))
				{
					result = current;
				}
			}
			return result;
		}

		/// <summary>
		/// Same search as FirstItemOrDefault, but throws InvalidOperationException instead of
		/// returning default when nothing qualifies.
		/// </summary>
		public static T FirstItem<T>(this IEnumerable<T> source)
		{
			foreach(T current in source)
			{
				if(!current.Equals(default(T)))
				{
					return current;
				}
			}
			throw new InvalidOperationException("Item does not exist.");
		}

		public static T FirstItem<T>(this IEnumerable<T> source, Predicate<T> predicate)
		{
			foreach(T current in source)
			{
				if(!current.Equals(default(T)) && predicate(current))
				{
					return current;
				}
			}
			throw new InvalidOperationException("Item does not exist.");
		}

		/// <summary>
		/// Buffers the sequence into a List first so the array can be sized exactly, then copies
		/// element by element; the array is independent of the source, so the source may change
		/// afterwards.
		/// </summary>
		public static T[] ToArrayCopy<T>(this IEnumerable<T> source)
		{
			List<T> list = new List<T>(source);
			T[] array = new T[list.Count];
			for(int i = 0; i < list.Count; i++)
			{
				array[i] = list[i];
			}
			return array;
		}

		public static int CountItems<T>(this IEnumerable<T> source)
		{
			int num = 0;
			foreach(T current in source)
			{
				num++;
			}
			return num;
		}
	}
	internal class AssemblyInfoAttribute : Attribute
	{
		// Constructors
		public AssemblyInfoAttribute(string str)
		{
		}
	}
	/// <summary>
	/// Builds RoutingQueryResult values from domains and answers collapsibility, completeness and
	/// routing questions about them.
	/// </summary>
	internal static class DomainExtensions
	{
		// Fields
		public static bool CollapsingDisabled = false;
		/// <summary>
		/// Matched against Domain.Name with the default string comparer, so the match is exact and
		/// case-sensitive.
		/// </summary>
		private static readonly HashSet<string> CollapsibleNames = new HashSet<string>
		{
			"Audio",
			"Gpi",
			"Input",
			"Output"
		};

		// Methods
		// Extension methods
		internal static RoutingQueryResult ToRoutingQueryResult(this Domain domain, List<RoutingQueryResult> nested)
		{
			PriroraAssert.Assert(domain != null, "domain != null");
			// Classification is filled only for Host domains and FormatName only for Io domains;
			// other kinds leave both null.
			Host host = domain as Host;
			string classification = (host != null) ? host.Classification.Name : null;
			Io io = domain as Io;
			string text = (io != null) ? io.GetFormatName() : null;
			IHasSubDomains hasSubDomains = domain as IHasSubDomains;
			NetManager netManager = NetManager.Instance;
			// ArrangementOfNested falls back to the enum's default value for domains without
			// sub-domains; IsWithinLocalHost compares with LocalId, while IsComplete compares with
			// LogicalId.
			RoutingQueryResult result = new RoutingQueryResult
			{
				Address = domain.Address,
				Classification = classification,
				FormatName = text,
				IoStyle = domain.Address.IOStyle,
				DisplayName = domain.Name,
				IsOnline = (domain.NetStatus == NetworkStatus.Online),
				IsCollapsible = (!DomainExtensions.CollapsingDisabled && DomainExtensions.IsCollapsible(domain)),
				IsHidden = (!domain.IsConnected),
				ArrangementOfNested = ((hasSubDomains != null) ? hasSubDomains.ArrangementOfSubDomains : default(IODevice.Arrangement)),
				Nested = nested,
				IsWithinLocalHost = (domain.Address.HostID == netManager.LocalId),
				IsComplete = DomainExtensions.IsComplete(domain, nested),
				IsRestricted = netManager.AllowedDevicesDatabase.IsAddressRestricted(domain.Address)
			};
			// Called on the fully built result, after every property, Nested included, has been
			// set.
			DiskTypeDriveConverter.OrderResource(result);
			return result;
		}

		internal static bool IsCollapsible(this Domain domain)
		{
			PriroraAssert.Assert(domain != null, "domain != null");
			// A domain qualifies either by address qualification or by name, so a domain named
			// "Gpi" is collapsible whatever its address.
			return domain.Address.QualifiedTo == DomainField.HostVideo || DomainExtensions.CollapsibleNames.Contains(domain.Name);
		}

		/// <summary>
		/// Domains on another host than the logical id count as complete; otherwise a non-empty
		/// nested list decides, and only a domain with no nested results falls back to its aliasing
		/// setting.
		/// </summary>
		private static bool IsComplete(this Domain domain, List<RoutingQueryResult> nested)
		{
			PriroraAssert.Assert(domain != null, "domain != null");
			if(domain.Address.HostID != NetManager.Instance.LogicalId)
			{
				return true;
			}
			if(nested != null && nested.Count > 0)
			{
				// Every nested result must already be complete, so one incomplete child makes the
				// parent incomplete.
				return EnumerableExtensions.AllMatch<RoutingQueryResult>(nested, result => result.IsComplete);
			}
			return domain.Aliasing != AliasingConfiguration.NoAlias;
		}

		/// <summary>
		/// Compares how many addresses are routed to this domain with how many signals it sums.
		/// Example: SummingCount 2 with one routed address gives false; with two or more it gives
		/// true.
		/// </summary>
		internal static bool IsFullyRouted(this Domain domain)
		{
			// Stays 0 for domains that do not sum signals, so those count as fully routed even
			// with no routes.
			uint summingCount = 0u;
			ISumsSignals sumsSignals = domain as ISumsSignals;
			if(sumsSignals != null)
			{
				summingCount = sumsSignals.SummingCount;
			}
			Address[] routedAddresses = RouteDatabase.Instance.GetRoutedAddresses(domain.Address);
			// A null answer from the route database is treated as zero routes.
			int routedCount = (routedAddresses != null) ? routedAddresses.Length : 0;
			return routedCount >= summingCount;
		}
	}
	/// <summary>
	/// Keeps one current session and one subject collection per session id; the public Start, Stop
	/// and Restart calls take syncObject, catch and trace any exception, and set a thread debug
	/// name for the call's duration.
	/// </summary>
	internal abstract class MultipleSessionServiceBase<TSession, TCallback> : ServiceWithCallback<TCallback>, IMultipleSessionService, IKeepAlive, ISessionContext where TSession : ClientSession where TCallback : class
	{
		// Fields
		public const Layers ServiceLayer = Layers.Mux0;
		private readonly SeverityTraceSource trace;
		private readonly object syncObject = new object();
		/// <summary>
		/// Holds only live sessions; an entry is removed by EndSession before that session is ended
		/// and disposed.
		/// </summary>
		private readonly Dictionary<int, TSession> currentSessions = new Dictionary<int, TSession>();
		/// <summary>
		/// Subject collections stay here after their session ends, until StopSession runs, which is
		/// what lets RestartSession rebuild a session from the same subjects.
		/// </summary>
		private readonly Dictionary<int, SubjectCollection> subjects = new Dictionary<int, SubjectCollection>();

		// Properties
		public SeverityTraceSource Trace
		{
			get
			{
				return this.trace;
			}
		}

		public PRIRORA.RoutingEngine.Router RoutingContext
		{
			get
			{
				return PRIRORA.RoutingEngine.Router.Instance;
			}
		}

		private Dictionary<int, TSession> CurrentSessions
		{
			get
			{
				return this.currentSessions;
			}
		}

		private Dictionary<int, SubjectCollection> Subjects
		{
			get
			{
				return this.subjects;
			}
		}

		// Methods
		protected MultipleSessionServiceBase(string name, SeverityTraceSource traceSource) : base(name, traceSource)
		{
			this.trace = traceSource;
		}

		public abstract void SendMessage(MsgEventArgs message);

		protected abstract TSession CreateSession(SubjectStyle style, int sessionId);

		public Domain ConvertSubjectToDomain(Subject subject)
		{
			return ProcessDictionaryDriveConverter.Instance.OrderResourceAndAddCommand(subject);
		}

		/// <summary>
		/// Reads the session dictionary without taking syncObject. An unknown id returns false
		/// silently; an id present with a null session also returns false, but is traced as an
		/// error and reported through SendMessage.
		/// </summary>
		protected bool TryGetCurrentSession(int sessionId, out TSession session)
		{
			bool result;
			if(!this.CurrentSessions.TryGetValue(sessionId, out session))
			{
				result = false;
			}
			else
			{
				if(session != null)
				{
					result = true;
				}
				else
				{
					this.Trace.TraceEvent(TraceEventType.Error, 0, "Service has no current session.");
					this.SendMessage(new ErrorMsgEventArgs("Service has no current session.", MsgAssignerArgs.StatusMessageDuration.Long));
					result = false;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns true once the new session is stored, even if its Begin failed, since
		/// InitNewSession only traces that failure; false means an exception was caught.
		/// </summary>
		public bool StartSession(SubjectCollection subjects, int sessionId)
		{
			this.Trace.TraceEvent(TraceEventType.Verbose, 0, string.Format("StartSession called with sessionId {0}", sessionId));
			try
			{
				ThreadManager.AddAndSetDebugName("Service.StartSession");
				lock(this.syncObject)
				{
					// Ending first means a repeated start with the same id disposes the old
					// session instead of leaving it behind the replaced dictionary entry.
					this.EndSession(sessionId);
					this.Subjects[sessionId] = subjects;
					this.InitNewSession(sessionId);
					return true;
				}
			}
			catch(Exception ex)
			{
				this.Trace.TraceEvent(TraceEventType.Error, 0, string.Format("StartSession: Encountered exception: {0}", ex));
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
			return false;
		}

		/// <summary>
		/// Removes both the live session and the stored subjects, so a later RestartSession for
		/// this id returns false.
		/// </summary>
		public void StopSession(int sessionId)
		{
			try
			{
				ThreadManager.AddAndSetDebugName("Service.StopSession");
				lock(this.syncObject)
				{
					this.EndSession(sessionId);
					if(!this.Subjects.Remove(sessionId))
					{
						this.Trace.TraceEvent(TraceEventType.Verbose, 0, string.Format("{0}: could not remove subject for ID {1} as it does not exist.", "StopSession", sessionId));
					}
				}
			}
			catch(Exception ex)
			{
				this.Trace.TraceEvent(TraceEventType.Error, 0, string.Format("StopSession: Encountered exception: {0}", ex));
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
		}

		public bool RestartSession(int sessionId)
		{
			this.Trace.TraceEvent(TraceEventType.Verbose, 0, string.Format("RestartSession called with sessionId {0}", sessionId));
			try
			{
				ThreadManager.AddAndSetDebugName("Service.RestartSession");
				lock(this.syncObject)
				{
					// Without stored subjects there is nothing to rebuild, so the id is rejected
					// before any session is ended.
					if(!this.Subjects.ContainsKey(sessionId))
					{
						return false;
					}
					this.EndSession(sessionId);
					this.InitNewSession(sessionId);
					return true;
				}
			}
			catch(Exception ex)
			{
				this.Trace.TraceEvent(TraceEventType.Error, 0, string.Format("RestartSession: Encountered exception: {0}", ex));
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
			return false;
		}

		/// <summary>
		/// Callers hold syncObject. The session is stored and OnSessionCreated runs before Begin,
		/// so that hook sees a session with no subjects yet; OnSessionStarted runs only when Begin
		/// succeeds, and a session whose Begin failed still stays in the dictionary.
		/// </summary>
		private void InitNewSession(int sessionId)
		{
			this.Trace.TraceEvent(TraceEventType.Verbose, 0, string.Format("InitNewSession called with sessionId {0}.", sessionId));
			SubjectCollection subjectCollection;
			if(!this.Subjects.TryGetValue(sessionId, out subjectCollection) || subjectCollection == null)
			{
				// Caught by the calling Start or Restart method, which traces it and returns
				// false.
				throw new InvalidOperationException("New session can not be initialised because no subjects are specified");
			}
			TSession session = this.CreateSession(subjectCollection.Style, sessionId);
			this.CurrentSessions[sessionId] = session;
			this.OnSessionCreated(session);
			if(!session.Begin(subjectCollection))
			{
				this.Trace.TraceEvent(TraceEventType.Error, 0, "InitNewSession failed: session failed to begin");
			}
			else
			{
				this.OnSessionStarted(session);
			}
		}

		private void EndAllSessions()
		{
			// The keys are copied first because EndSession removes entries, and changing a
			// Dictionary while enumerating its keys throws InvalidOperationException.
			int[] sessionIds = EnumerableExtensions.ToArrayCopy<int>(this.CurrentSessions.Keys);
			for(int i = 0; i < sessionIds.Length; i++)
			{
				this.EndSession(sessionIds[i]);
			}
		}

		/// <summary>
		/// Order matters: the ending hook sees the session while it is still registered, then it is
		/// unregistered, ended and disposed. An unknown id does nothing.
		/// </summary>
		private void EndSession(int sessionId)
		{
			TSession session;
			if(this.CurrentSessions.TryGetValue(sessionId, out session))
			{
				this.OnSessionEnding(session);
				this.CurrentSessions.Remove(sessionId);
				session.End();
				session.Dispose();
			}
		}

		protected virtual void OnSessionCreated(TSession session)
		{
		}

		protected virtual void OnSessionStarted(TSession session)
		{
		}

		protected virtual void OnSessionEnding(TSession session)
		{
		}

		/// <summary>
		/// Ends every live session under the lock when disposing managed state; the finally makes
		/// sure the base dispose runs even if ending a session throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if(disposing)
				{
					lock(this.syncObject)
					{
						this.EndAllSessions();
					}
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}
	/// <summary>
	/// Holds one session's input subjects and their subject-to-domain map between Begin and End;
	/// syncObject guards both.
	/// </summary>
	internal abstract class ClientSession : DisposableObject
	{
		// Fields
		private readonly SeverityTraceSource traceSource;
		protected object syncObject = new object();
		private ISessionContext context;
		private int id;
		private SubjectsToDomainsMapper subjectsMapper;
		private SubjectCollection inputSubjects;
		private SubjectDomainMap subjectDomainMap;

		// Properties
		protected SeverityTraceSource TraceSource
		{
			get
			{
				return this.traceSource;
			}
		}

		public ISessionContext Context
		{
			get
			{
				return this.context;
			}
			private set
			{
				this.context = value;
			}
		}

		public int Id
		{
			get
			{
				return this.id;
			}
			private set
			{
				this.id = value;
			}
		}

		private SubjectsToDomainsMapper SubjectsMapper
		{
			get
			{
				return this.subjectsMapper;
			}
			set
			{
				this.subjectsMapper = value;
			}
		}

		protected SubjectCollection InputSubjects
		{
			get
			{
				return this.inputSubjects;
			}
			private set
			{
				this.inputSubjects = value;
			}
		}

		protected SubjectDomainMap SubjectDomainMap
		{
			get
			{
				return this.subjectDomainMap;
			}
			private set
			{
				this.subjectDomainMap = value;
			}
		}

		/// <summary>
		/// True from a successful Begin until End or Dispose clears the input subjects.
		/// </summary>
		internal bool HasSubjects
		{
			get
			{
				return this.InputSubjects != null;
			}
		}

		/// <summary>
		/// Builds the outward collection under the lock: with no map it uses a copy of the input
		/// subjects, otherwise the map's subjects, and keeps the input's IOStyle and Style.
		/// </summary>
		internal SubjectCollection MappedSubjects
		{
			get
			{
				SubjectCollection result;
				lock(this.syncObject)
				{
					if(!this.HasSubjects)
					{
						result = null;
					}
					else
					{
						SubjectDomainMap map = this.SubjectDomainMap;
						Subject[] array;
						if(map == null)
						{
							SubjectCollection input = this.InputSubjects;
							if(input == null)
							{
								array = null;
							}
							else
							{
								array = input.ToArrayCopy<Subject>();
							}
							// Ensures the list handed on is never null, falling back to a single
							// Subject.None entry.
							array = (array ?? new Subject[]
							{
								Subject.None
							});
						}
						else
						{
							array = map.Subjects;
						}
						Subject[] mappedSubjects = array;
						// Only the map's Subjects property can produce null here; that case yields
						// the shared empty collection instead of failing.
						if(mappedSubjects == null)
						{
							this.TraceSource.TraceEvent(TraceEventType.Error, 0, "get_MappedSubjects: subjects is null");
							result = SubjectCollection.Empty;
						}
						else
						{
							DomainsManager domains = NetManager.Instance.Domains;
							ushort hubId;
							if(domains != null)
							{
								// The hub id passed into the result comes from this call; it is 0
								// whenever the domains manager is not available.
								hubId = QueueEditorDriveConverter.AddCommand(domains, map);
							}
							else
							{
								hubId = 0;
							}
							// The map may be null on this path; IsRangeOfSubjects then returns
							// false because it checks for a null map.
							bool isRangeOfSubjects = map.IsRangeOfSubjects(this.InputSubjects.IOStyle);
							result = new SubjectCollection(mappedSubjects, this.InputSubjects.IOStyle, this.InputSubjects.Style, hubId, isRangeOfSubjects);
						}
					}
				}
				return result;
			}
		}

		// Constructors
		internal ClientSession(ISessionContext sessionContext, int id, SubjectsToDomainsMapper subjectsMapper)
		{
			PriroraAssert.Assert(sessionContext != null, "sessionContext != null");
			PriroraAssert.Assert(subjectsMapper != null, "subjectsMapper != null");
			this.traceSource = sessionContext.Trace;
			this.Context = sessionContext;
			this.Id = id;
			this.SubjectsMapper = subjectsMapper;
		}

		// Methods
		public virtual bool Begin(SubjectCollection subjects)
		{
			PriroraAssert.Assert(subjects != null, "subjects != null");
			foreach(Subject subject in subjects)
			{
				if(subject == null)
				{
					this.TraceSource.TraceEvent(TraceEventType.Error, 0, "Session.Begin: one or more provided subjects is null");
					return false;
				}
			}
			lock(this.syncObject)
			{
				this.InputSubjects = subjects;
				// Needs SubjectsMapper, which Dispose sets to null, so Begin must not run on a
				// disposed session.
				this.SubjectDomainMap = this.SubjectsMapper.MapSubjectsToDomains(subjects);
			}
			return true;
		}

		/// <summary>
		/// Clears the subjects and map but keeps the context and mapper, unlike Dispose.
		/// </summary>
		public virtual void End()
		{
			lock(this.syncObject)
			{
				this.InputSubjects = null;
				this.SubjectDomainMap = null;
			}
		}

		/// <summary>
		/// Clears all references under the session lock, and the finally runs the base dispose even
		/// if clearing throws.
		/// </summary>
		protected override void Dispose(bool canDisposeManagedResources)
		{
			lock(this.syncObject)
			{
				try
				{
					this.InputSubjects = null;
					this.SubjectDomainMap = null;
					this.Context = null;
					this.SubjectsMapper = null;
				}
				finally
				{
					base.Dispose(canDisposeManagedResources);
				}
			}
		}
	}
	/// <summary>
	/// Decides whether a mapped collection counts as a range of subjects.
	/// </summary>
	internal static class SubjectDomainMapExtensions
	{
		// Methods
		// Extension methods
		internal static bool IsRangeOfSubjects(this SubjectDomainMap map, RoutingAssignerArgs.IoStyle ioStyle)
		{
			if(ioStyle != RoutingAssignerArgs.IoStyle.DigitalAudio)
			{
				return false;
			}
			Subject[] subjects = (map != null) ? map.Subjects : null;
			if(subjects == null)
			{
				return false;
			}
			for(int i = 0; i < subjects.Length; i++)
			{
				Subject subject = subjects[i];
				Domain domain = map.GetDomain(subject);
				if(domain != null)
				{
					Domain[] subDomains = NetManager.Instance.Domains.GetSubDomains(domain.Address, RoutingAssignerArgs.IoStyle.None, Signals.None);
					if(EnumerableExtensions.HasAny<Domain>(subDomains, subDomain => subDomain.IsFullyRouted()))
					{
						return true;
					}
					if(subDomains.Length == 0 && domain.IsFullyRouted())
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
namespace PRIRORA.RoutingEngine.ClientServices.Subjects
{
	/// <summary>
	/// Validation helpers for collections of addressed subjects.
	/// </summary>
	public static class AddressedSubjectRangeHelpers
	{
		// Methods
		public static Dictionary<AddressedSubject, Address> ExtractAddresses(this IList<AddressedSubject> subjects, TraceSource traceSource, string tracePrefix)
		{
			PriroraAssert.Assert(subjects != null, "subjects is null");
			PriroraAssert.Assert(traceSource != null, "traceSource is null");
			PriroraAssert.Assert(tracePrefix != null, "tracePrefix is null");
			Dictionary<AddressedSubject, Address> result;
			if(subjects.Count == 0)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "{0} No subjects provided", new object[]
				{
					tracePrefix
				});
				result = null;
			}
			else
			{
				if(global::RoutingEngine.ClientServices.EnumerableExtensions.HasAny<AddressedSubject>(subjects, subject => subject.Address.IsFullyMasked))
				{
					traceSource.TraceEvent(TraceEventType.Error, 0, "{0} One or more provided subjects are invalid", new object[]
					{
						tracePrefix
					});
					result = null;
				}
				else
				{
					Dictionary<AddressedSubject, Address> dictionary = new Dictionary<AddressedSubject, Address>(subjects.Count);
					foreach(AddressedSubject current in subjects)
					{
						// The indexer overwrites, so a subject listed twice produces a single
						// entry.
						dictionary[current] = current.Address;
					}
					result = dictionary;
				}
			}
			return result;
		}

		/// <summary>
		/// The first address sets the IOStyle every later address must share; only later addresses
		/// are also checked for full masking. Example: styles A, A, B fail at the third address,
		/// and an empty sequence returns true.
		/// </summary>
		public static bool ValidateRange(this IEnumerable<Address> subjectAddresses, TraceSource traceSource, string tracePrefix)
		{
			PriroraAssert.Assert(subjectAddresses != null, "subjectAddress is null");
			PriroraAssert.Assert(traceSource != null, "traceSource is null");
			PriroraAssert.Assert(tracePrefix != null, "tracePrefix is null");
			RoutingAssignerArgs.IoStyle? ioStyle = null;
			bool first = true;
			foreach(Address current in subjectAddresses)
			{
				if(first)
				{
					ioStyle = new RoutingAssignerArgs.IoStyle?(current.IOStyle);
					first = false;
				}
				else
				{
					if(current.IsFullyMasked || current.IOStyle != ioStyle)
					{
						string message = string.Format("{0} Provided range of subjects is invalid", tracePrefix);
						traceSource.TraceEvent(TraceEventType.Error, 0, message);
						return false;
					}
				}
			}
			return true;
		}
	}
}
namespace RoutingEngine.ClientServices
{
	/// <summary>
	/// Maps each subject on its own, converting it to a domain through the session context.
	/// </summary>
	internal sealed class ArbitrarySubjectsToDomainsMapper : SubjectsToDomainsMapper
	{
		// Fields
		private readonly ISessionContext context;

		// Constructors
		public ArbitrarySubjectsToDomainsMapper(ISessionContext context)
		{
			PriroraAssert.Assert(context != null, "context is null");
			this.context = context;
		}

		// Methods
		public override SubjectDomainMap MapSubjectsToDomains(SubjectCollection subjectCollection)
		{
			SubjectDomainMap result;
			if(subjectCollection == null)
			{
				this.context.Trace.TraceEvent(TraceEventType.Warning, 0, "{0} Provided collection of subjects is invalid", new object[]
				{
					"ArbitrarySubjectsToDomainsMapper.ValidateSubjects"
				});
				result = null;
			}
			else
			{
				if(subjectCollection.Count == 0)
				{
					this.context.Trace.TraceEvent(TraceEventType.Information, 0, "{0} Provided collection of subjects is empty", new object[]
					{
						"ArbitrarySubjectsToDomainsMapper.ValidateSubjects"
					});
					result = SubjectDomainMap.Empty;
				}
				else
				{
					Subject[] array = subjectCollection.ToArrayCopy<Subject>();
					List<KeyValuePair<Subject, Domain>> list = new List<KeyValuePair<Subject, Domain>>(subjectCollection.Count);
					for(int i = 0; i < array.Length; i++)
					{
						Subject subject = array[i];
						Domain domain = this.context.ConvertSubjectToDomain(subject);
						// Subjects that convert to no domain are dropped, so the map can hold
						// fewer pairs than the input has subjects.
						if(domain != null)
						{
							list.Add(new KeyValuePair<Subject, Domain>(subject, domain));
						}
					}
					result = new SubjectDomainMap(list);
				}
			}
			return result;
		}
	}
}

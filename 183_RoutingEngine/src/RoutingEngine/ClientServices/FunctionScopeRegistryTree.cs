/*
 * Holds per-session query state for a client: the trace source and domains manager come from the
 * constructor argument, and a mapper turns the subjects given at session start into a
 * subject-to-domain map. DetachBuilderAndTestStream starts a session by storing the subjects and
 * their map, SearchConfigAndTestStream clears both, and Dispose also drops the manager and mapper.
 * OpenNodeAndTestStream reports the current subjects, combined with the mapped subjects and a
 * count derived from the domains manager.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
	/// <summary>
	/// Base class for query sessions from clients.
	/// </summary>
	public abstract class FunctionScopeRegistryTree : OutlineContextStubLoader
	{
		/// <summary>
		/// Cleared on dispose; while it is null, OpenNodeAndTestStream reports a count of zero.
		/// </summary>
		private DomainsManager dataAvailableAndcancelInitialized;


		/// <summary>
		/// Each session has an own trace source.
		/// </summary>
		private readonly TraceSource nextColorAndcancelInitialized;

		private ConnectionSiteRegistryTree colorHeaderAndcancelInitialized;

		private SubjectCollection colorPositionAndcancelInitialized;

		private GroupResolverRegistryTree addressCountAndcancelInitialized;


		internal FunctionScopeRegistryTree(DirectoryEventArgsRegistryTree urlList, ConnectionSiteRegistryTree cancelInitialized)
		{
			nextColorAndcancelInitialized = urlList.JoinComponent;
			dataAvailableAndcancelInitialized = urlList.ExtractPlugin.NavigateSolution.Domains;
			SubjectsMapper = cancelInitialized;
		}


		internal TraceSource OpenConditionAndTestStream
		{
			get { return nextColorAndcancelInitialized; }
		}

		public ConnectionSiteRegistryTree SubjectsMapper
		{
			get { return colorHeaderAndcancelInitialized; }
			private set { colorHeaderAndcancelInitialized = value; }
		}

		public SubjectCollection InputSubjects
		{
			get { return colorPositionAndcancelInitialized; }
			private set { colorPositionAndcancelInitialized = value; }
		}

		public GroupResolverRegistryTree SubjectDomainMap
		{
			get { return addressCountAndcancelInitialized; }
			private set { addressCountAndcancelInitialized = value; }
		}


		/// <summary>
		/// Returns SubjectCollection.Empty before a session starts; with no domain map the subjects
		/// become a single Subject.None, while the IO style and style always come from the input
		/// subjects.
		/// </summary>
		public SubjectCollection OpenNodeAndTestStream
		{
			get
			{
				SubjectCollection stockStreamItem = InputSubjects;
				if (stockStreamItem == null)
				{
					return SubjectCollection.Empty;
				}

				GroupResolverRegistryTree bssidsArray = SubjectDomainMap;
				Subject[] insertFileLog = bssidsArray != null ? bssidsArray.SortForm : new[] {Subject.None};

				ushort processColor = dataAvailableAndcancelInitialized != null
					                 ? EmulatorAttributeRegistryTree.DetachBookmark(dataAvailableAndcancelInitialized, bssidsArray)
					                 : (ushort) 0;

				return new SubjectCollection(insertFileLog, stockStreamItem.IOStyle, stockStreamItem.Style, processColor);
			}
		}

		public bool OpenMenuAndTestStream
		{
			get { return InputSubjects != null; }
		}


		public virtual bool DetachBuilderAndTestStream(SubjectCollection urlList)
		{
			OpenConditionAndTestStream.TraceEvent(TraceEventType.Information, 0, "Session.Begin");

			// A collection with any null subject is refused and leaves the previous session state
			// unchanged.
			if (urlList.Any(subject => subject == null))
			{
				OpenConditionAndTestStream.TraceEvent(TraceEventType.Error, 0, "{0}: one or more provided subjects is null",
					"Session.Begin");
				return false;
			}

			// Unlike null subjects, which return false, a missing mapper (as after Dispose)
			// throws.
			ConnectionSiteRegistryTree resultSteps = SubjectsMapper;
			if (resultSteps == null)
			{
				throw new InvalidOperationException("No subjects mapper available");
			}

			InputSubjects = urlList;
			SubjectDomainMap = resultSteps.FormatDomainAndTestStream(urlList);
			return true;
		}

		public virtual void SearchConfigAndTestStream()
		{
			OpenConditionAndTestStream.TraceEvent(TraceEventType.Information, 0, "Session.End");
			InputSubjects = null;
			SubjectDomainMap = null;
		}

		/// <summary>
		/// Fields are cleared only on explicit disposal, and the finally block ensures the base
		/// class is disposed even if a setter throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					InputSubjects = null;
					SubjectDomainMap = null;
					dataAvailableAndcancelInitialized = null;
					SubjectsMapper = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}
}

/*
 * Holds the cue manager's saved state for a project, serialised through both DataContract and
 * protobuf attributes. The public constructor turns each live Cue into a CueProjectMemento for the
 * given automation version and copies every other setting as it is passed; the read-only
 * properties hand the stored values back. Cues() goes the other way, building Cue objects from the
 * stored mementos on its first call, dropping any whose UniqueId is already present, and caching
 * the list for later calls. OnDeserializing resets a set of fields to defaults before
 * deserialisation fills them, so a value absent from the stream keeps that default.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.AudioServer.Automation;
using PRIRORA.AudioServer.CommonLibrary;
using PRIRORA.AudioServer.Remote;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.AudioServer.StartupManager;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MetaMatrix;
using PRIRORA.ProjectLib;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using PRIRORA.Utils.Prirora.Console.KmmZone;
using PRIRORA.Utils.Prirora.Console.Processing;
using PRIRORA.Utils.Prirora.Console.LargeFormat;
using PRIRORA.Utils.Prirora.Console.LargeFormat.KmmZone;
using System.Diagnostics;
using PRIRORA.GenericFunctionLib;
using ProtoBuf;
using PRIRORA.AudioServer.CueMidi;
using PRIRORA.DanteDotNet;

using Fan = PRIRORA.AudioServer.CommonLibrary.Fan;
using Version = PRIRORA.AudioServer.Remote.Version;

namespace PRIRORA.AudioServer.CueAutomation
{
	/// <summary>
	/// Each persisted field carries a DataMember and, except m_globalFilter, a numbered
	/// ProtoMember; the protobuf numbers identify fields in stored data, so an existing number must
	/// not be changed or given to a different field.
	/// </summary>
	[DataContract]
	[ProtoContract]
	internal class CueManagerMemento : ProjectMemento
	{
		/// <summary>
		/// Null when the memento was built without a cue list, in which case Cues() also returns
		/// null.
		/// </summary>
		[DataMember]
		[ProtoMember(1)]
		private List<CueProjectMemento> m_cueMementos;
		[DataMember]
		[ProtoMember(2)]
		private int m_currentCueIndex;
		[DataMember]
		[ProtoMember(3)]
		private int m_selectedCueIndex;
		[DataMember]
		[ProtoMember(4)]
		private MergeType m_mergeType;
		[DataMember]
		[ProtoMember(5)]
		private bool m_groupEditBypass;
		[DataMember]
		[ProtoMember(6)]
		private CueManagerMode m_mode;
		[DataMember]
		[ProtoMember(7)]
		private bool m_skipBypass;
		[DataMember]
		[ProtoMember(8)]
		private bool m_autoStore;
		[DataMember]
		[ProtoMember(9)]
		private bool m_bypassTriggerTimes;
		[DataMember]
		[ProtoMember(10)]
		private bool[] m_bypassInputActions;
		[DataMember]
		[ProtoMember(11)]
		private bool m_oneShotArmed;
		/// <summary>
		/// Has no ProtoMember, so only the DataContract path carries it; the public constructor
		/// always stores null here.
		/// </summary>
		[DataMember]
		private GlobalFilter m_globalFilter;
		[DataMember]
		[ProtoMember(12)]
		private SceneFilterValueEventArgs m_globalFilterArgs;
		[DataMember]
		[ProtoMember(14)]
		private Snapshot m_projectSnapshot;
		[DataMember]
		[ProtoMember(15)]
		private bool m_crossfadeBypass;
		[DataMember]
		[ProtoMember(16)]
		private CrossfadeFilter m_crossfadeDefaults;
		[DataMember]
		[ProtoMember(17)]
		private bool m_autoId;
		[DataMember]
		[ProtoMember(18)]
		private bool[] m_bypassOutputActions;
		[DataMember]
		[ProtoMember(19)]
		private bool m_transitionBypass;
		[DataMember]
		[ProtoMember(20)]
		private Snapshot m_changesSnapshot;
		/// <summary>
		/// IsRequired makes protobuf-net write this value even when it equals the enum's default
		/// value.
		/// </summary>
		[DataMember]
		[ProtoMember(21, IsRequired = true)]
		private AutomationSceneRecallMode m_recallMode;
		[DataMember]
		[ProtoMember(22)]
		private bool m_groupEditAll;
		[DataMember]
		[ProtoMember(23)]
		private bool m_groupEditAllEnable;
		[DataMember]
		[ProtoMember(24)]
		private bool m_goBypass;
		[DataMember]
		[ProtoMember(25)]
		private ProtectFilterValueEventArgs m_protectFilterArgs;
		[DataMember]
		[ProtoMember(26)]
		private CueLockMode m_lockMode;
		/// <summary>
		/// Not serialised: a cache filled by Cues() from m_cueMementos and cleared on
		/// deserialising, so it is rebuilt from the loaded mementos.
		/// </summary>
		private List<Cue> m_oldProjectCueList;

		private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(nameof(CueManagerMemento));

		/// <summary>
		/// Parameterless constructor for the serialisers; it sets nothing, so field defaults come
		/// from OnDeserializing and the stream.
		/// </summary>
		private CueManagerMemento()
		{
			// for serialisation
		}

		public CueManagerMemento(int automationVersion, List<Cue> cuesList, int currentCueIndex, int selectedCueIndex, MergeType mergeType, bool groupEditBypass, CueManagerMode mode, AutomationSceneRecallMode recallMode, bool goBypass, bool skipBypass, bool autoStore, bool bypassTriggerTimes, bool[] bypassInputActions, bool oneShotArmed, SceneFilterValueEventArgs globalFilterArgs,
			Snapshot projectSnapshot, bool crossfadeBypass, CrossfadeFilter crossfadeDefaults, bool autoId, bool[] bypassOutputActions, bool transitionBypass, Snapshot changesSnapshot, bool groupEditAll, bool groupEditAllEnable, ProtectFilterValueEventArgs protectFilterArgs, CueLockMode lockMode)
		{
			// A null list marks an initialising memento with no cues, which is kept distinct from
			// an empty list: an empty list gives Cues() an empty list, null gives null.
			if(cuesList != null)
			{
				m_cueMementos = new List<CueProjectMemento>();
				// Cues are stored as mementos produced by each Cue for the given automation
				// version, not as live Cue objects.
				foreach(Cue cue in cuesList)
					m_cueMementos.Add(cue.ProjectMemento(automationVersion));
			}
			else
			{  // just initialising
				m_cueMementos = null;
			}
			m_currentCueIndex = currentCueIndex;
			m_selectedCueIndex = selectedCueIndex;
			m_mergeType = mergeType;
			m_groupEditBypass = groupEditBypass;
			m_mode = mode;
			m_recallMode = recallMode;
			m_goBypass = goBypass;
			m_skipBypass = skipBypass;
			m_autoStore = autoStore;
			m_bypassTriggerTimes = bypassTriggerTimes;
			m_bypassInputActions = bypassInputActions;
			m_oneShotArmed = oneShotArmed;
			m_globalFilterArgs = globalFilterArgs;
			// Only the filter arguments are kept; the GlobalFilter property of a memento made here
			// is always null.
			m_globalFilter = null;
			m_projectSnapshot = projectSnapshot;
			m_crossfadeBypass = crossfadeBypass;
			m_crossfadeDefaults = crossfadeDefaults;
			m_autoId = autoId;
			m_bypassOutputActions = bypassOutputActions;
			m_transitionBypass = transitionBypass;
			m_changesSnapshot = changesSnapshot;
			m_groupEditAll = groupEditAll;
			m_groupEditAllEnable = groupEditAllEnable;
			m_protectFilterArgs = protectFilterArgs;
			m_lockMode = lockMode;
		}

		/// <summary>
		/// Returns saved list of Cues (may be null)
		/// </summary>
		internal List<Cue> Cues()
		{
			if(m_cueMementos == null)
				return null;
			// The list is built once; later calls return the same list and the same Cue instances
			// without reading the mementos again.
			if(m_oldProjectCueList == null)
			{
				m_oldProjectCueList = new List<Cue>();
				foreach(CueProjectMemento memento in m_cueMementos)
				{
					Cue cue = new Cue(memento);
					// A linear search by UniqueId keeps the first cue with each id; for mementos
					// with ids 5, 7, 5 the result holds cues 5 and 7, and the second 5 is disposed
					// and reported.
					if(m_oldProjectCueList.Find(c => c.UniqueId == cue.UniqueId) == null)
						m_oldProjectCueList.Add(cue);
					else
					{
						// The rejected cue was already constructed, so it is disposed here because
						// nothing else keeps a reference to it.
						cue.Dispose();
						s_trace.TraceEvent(TraceEventType.Error, 0, "Cues: Ignoring a DUPLICATE CUE in this project!");
						// Besides the trace entry, the duplicate is reported to the user on the
						// status bar.
						StatusBar.SendErrorMessage(new ErrorMsgEventArgs("Ignored a duplicate Cue in Showfile.", MsgAssignerArgs.StatusMessageDuration.Medium));
					}
				}
			}
			return m_oldProjectCueList;
		}

		internal int CurrentCueIndex
		{
			get { return m_currentCueIndex; }
		}

		internal int SelectedCueIndex
		{
			get { return m_selectedCueIndex; }
		}

		internal MergeType MergeType
		{
			get { return m_mergeType; }
		}

		internal bool GroupEditBypass
		{
			get { return m_groupEditBypass; }
		}

		internal CueManagerMode Mode
		{
			get { return m_mode; }
		}

		internal AutomationSceneRecallMode RecallMode
		{
			get { return m_recallMode; }
		}

		public bool GoBypass
		{
			get { return m_goBypass; }
		}

		public bool SkipBypass
		{
			get { return m_skipBypass; }
		}

		public bool AutoStore
		{
			get { return m_autoStore; }
		}

		public bool BypassTriggerTimes
		{
			get { return m_bypassTriggerTimes; }
		}

		public bool[] BypassInputActions
		{
			get { return m_bypassInputActions; }
		}

		/// <summary>
		/// We can't do this in the project because there is no snapshot with this as part of it.
		/// Options snapshots don't work because this can only be changed on a running studio
		/// Next project also doesn't work as the state is not persistant
		/// </summary>
		public bool OneShotArmed
		{
			get { return m_oneShotArmed; }
		}

		public GlobalFilter GlobalFilter
		{
			get { return m_globalFilter; }
		}

		public SceneFilterValueEventArgs GlobalFilterArgs
		{
			get { return m_globalFilterArgs; }
		}

		/// <summary>
		/// The project scene
		/// </summary>
		public Snapshot ProjectSnapshot
		{
			get { return m_projectSnapshot; }
		}

		/// <summary>
		/// Global crossfade bypass
		/// </summary>
		public bool CrossfadeBypass
		{
			get { return m_crossfadeBypass; }
		}

		public CrossfadeFilter CrossfadeDefaults
		{
			get	{ return m_crossfadeDefaults; }
		}

		public bool AutoId
		{
			get { return m_autoId; }
		}

		public bool[] BypassOutputActions
		{
			get { return m_bypassOutputActions; }
		}

		public bool TransitionBypass
		{
			get { return m_transitionBypass; }
		}

		public Snapshot ChangesSnapshot
		{
			get { return m_changesSnapshot; }
		}

		public bool GroupEditAll
		{
			get { return m_groupEditAll; }
		}

		public bool GroupEditAllEnable
		{
			get { return m_groupEditAllEnable; }
		}

        public ProtectFilterValueEventArgs ProtectFilerArgs
		{
			get { return m_protectFilterArgs; }
		}

		public CueLockMode LockMode
		{
			get { return m_lockMode; }
		}

		/// <summary>
		/// Runs before field values are read in; the fields reset here keep these values when the
		/// stream has no entry for them.
		/// </summary>
		[OnDeserializing]
		private void OnDeserializing(StreamingContext context)
		{
			m_bypassInputActions = null;
			m_changesSnapshot = null;
			m_globalFilter = null;
			m_globalFilterArgs = null;
			// Recall mode defaults to Seamless rather than the enum's zero value.
			m_recallMode = AutomationSceneRecallMode.Seamless;
			m_groupEditAll = false;
			m_groupEditAllEnable = false;
			// Clearing the cache makes the next Cues() call build fresh Cue objects from the
			// loaded mementos.
			m_oldProjectCueList = null;
			m_protectFilterArgs = null;
		}
	}
}

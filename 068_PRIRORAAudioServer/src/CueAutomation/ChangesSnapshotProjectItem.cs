/*
 * Saves and restores a changes-level snapshot as one item of a project file. On save,
 * SnapshotManager fills a fresh Snapshot through the stored filter, the snapshot is upgraded to
 * data version 36, and it is wrapped in a protobuf memento inside a ProjectItemMemento. On load,
 * the stored snapshot is handed to CueManager as IncomingChangesSnapshot, which is reset to null
 * first. The NeedToSave flag is what UnsavedData reports, and ClearUnsavedDataFlag resets it.
 * MakeModel registers the private memento type so the protobuf model can write and read it.
 */
using ProtoBuf;
using ProtoBuf.Meta;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib.Interfaces;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;

namespace PRIRORA.AudioServer.CueAutomation
{
	/// <summary>
	/// This class encapsulates snapshotting the [DataManager] at the Changes level and storage in a project file
	/// </summary>
	internal class ChangesSnapshotProjectItem : IProjectItem
	{
		/// <summary>
		/// Backs NeedToSave; ClearUnsavedDataFlag writes this field directly, so clearing skips the
		/// setter's verbose trace.
		/// </summary>
		private bool m_needToSave;

		//---------------------------------------------------------
		// Project item overrides
		//---------------------------------------------------------
		private const int CurrentMajorVersion = 1;
		private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ChangesSnapshotProjectItem");
		/// <summary>
		/// Passed to StoreChangesSnapshot on every save to decide which changes the captured
		/// snapshot contains.
		/// </summary>
		private readonly GlobalFilter m_projectSaveChangesFilter;

		public ChangesSnapshotProjectItem(GlobalFilter projectSaveChangesFilter)
		{
			m_projectSaveChangesFilter = projectSaveChangesFilter;
		}

		public bool NeedToSave
		{
			get { return m_needToSave; }
			set
			{
				m_needToSave = value;
				s_trace.TraceEvent(TraceEventType.Verbose, 0, "NeedToSave: Need to save set to {0}", m_needToSave);
			}
		}

		public RuntimeTypeModel MakeModel()
		{
			var typeModel = RuntimeTypeModel.Create();

			// Tag 101 is how protobuf records that a ProjectMemento is really a
			// ChangesSnapshotMemento, so changing it would stop existing files from resolving to
			// this type.
			typeModel[typeof(ProjectMemento)]
				.AddSubType(101, typeof(ChangesSnapshotMemento));

			CueManager.AddSpecialTypesToModel(typeModel);

			return typeModel;
		}

		public string Name()
		{
			return "Changes Snapshot";
		}

		public string FileName()
		{
			return "ChangesSnapshot";
		}

		public int DataMajorVersion()
		{
			return CurrentMajorVersion;
		}

		/// <summary>
		/// Kept equal to the version target passed to AllUpgradeDowngrade in Save, so the stored
		/// data matches the minor version written beside it.
		/// </summary>
		public int DataMinorVersion()
		{
			//Cue Memento user count was bumped to version 36
			return 36;
		}

		public bool UnsavedData()
		{
			var ret = NeedToSave;

			s_trace.TraceEvent(TraceEventType.Verbose, 0, "UnsavedData: Returning {0}", ret);
			return ret;
		}

		public void ClearUnsavedDataFlag()
		{
			s_trace.TraceEvent(TraceEventType.Information, 0, "ClearUnsavedDataFlag: Called");
			m_needToSave = false;
		}


		public void Save(out ProjectItemMemento itemMemento)
		{
			s_trace.TraceEvent(TraceEventType.Information, 0, "Save: Beginning save of {0}...", Name());
			var beginTickCount = Environment.TickCount;
			var changesSnapshot = new Snapshot();
			Singleton<SnapshotManager>.Instance.StoreChangesSnapshot(changesSnapshot, m_projectSaveChangesFilter);

			// Brings every memento in the snapshot up to version 36 before wrapping, matching
			// DataMinorVersion.
			changesSnapshot.AllUpgradeDowngrade(UpgradeDowngrade.DataUpgradeToNewest, 36, null);

			// The guard keeps the whole snapshot dump from running unless verbose tracing is
			// switched on.
			if (s_trace.Switch.ShouldTrace(TraceEventType.Verbose))
			{
				s_trace.TraceEvent(TraceEventType.Verbose, 0, "Save: Project changes snapshot looks like:");
				changesSnapshot.ShowMementos("  ");
			}

			var changesSnapshotMemento = new ChangesSnapshotMemento(changesSnapshot);

			IProjectItem pi = this;
			// UnsavedData is read at save time, and Save leaves the flag set; resetting it is
			// ClearUnsavedDataFlag's job.
			itemMemento = new ProjectItemMemento(changesSnapshotMemento, pi.Name(), pi.FileName(),
				pi.DataMajorVersion(), pi.DataMinorVersion(), pi.UnsavedData());

			var endTickCount = Environment.TickCount;
			s_trace.TraceEvent(TraceEventType.Information, 0, "Save: Saving {0} took {1}ms", Name(),
				endTickCount - beginTickCount);
		}

		public void Load(ProjectItemMemento itemMemento)
		{
			s_trace.TraceEvent(TraceEventType.Information, 0, "Load: Beginning load of {0}...", Name());
			var beginTickCount = Environment.TickCount;

			// Cleared before any check, so a memento of another type, or a null one that throws,
			// leaves no snapshot from an earlier load in place.
			CueManager.TheCueManager.IncomingChangesSnapshot = null;
			if (itemMemento != null)
			{
				if (itemMemento.Memento is ChangesSnapshotMemento sourceMemento)
				{
					if (s_trace.Switch.ShouldTrace(TraceEventType.Verbose))
					{
						s_trace.TraceEvent(TraceEventType.Verbose, 0, "Load: Project changes snapshot looks like:");
						sourceMemento.ChangesSnapshot.ShowMementos("  ");
					}

					CueManager.TheCueManager.IncomingChangesSnapshot = sourceMemento.ChangesSnapshot;
				}
				else
				{
					s_trace.TraceEvent(TraceEventType.Error, 0, "Load: No changes snapshot found!");
				}
			}
			else
			{
				// By this point IncomingChangesSnapshot has already been set to null.
				throw new ArgumentNullException("itemMemento", "Invalid memento data during Load()");
			}

			var endTickCount = Environment.TickCount;
			s_trace.TraceEvent(TraceEventType.Information, 0, "Load: Loading {0} took {1}ms", Name(),
				endTickCount - beginTickCount);
		}

		public void WaitForLoadCompletion()
		{
		}

		public void Clear()
		{
			s_trace.TraceEvent(TraceEventType.Information, 0, "Clear: Clear of {0}", Name());
		}

		void IProjectItem.SafeShutdown()
		{
		}

		void IProjectItem.WaitForSafeShutdownCompletion()
		{
		}

		bool IProjectItem.CheckValidDataVersion(int majorVersion)
		{
			// Accepts any major version up to the current one: 0 or 1 passes, 2 is rejected.
			return majorVersion <= ((IProjectItem)this).DataMajorVersion();
		}

		public MementoSerializationScheme GetMementoSerializationSchemeFromVersion(int majorVersion)
		{
			// Protobuf contracts are used whatever major version is given.
			return MementoSerializationScheme.ProtoContract;
		}

		/// <summary>
		/// Exposed for the ServerDiag.
		/// </summary>
		/// <param name="level"></param>
		internal void SetTraceLevel(SourceLevels level)
		{
			s_trace.Switch.Level = level;
		}

		[ProtoContract]
		private class ChangesSnapshotMemento : ProjectMemento
		{
			/// <summary>
			/// Field number 1 identifies the snapshot in stored data and must not change.
			/// </summary>
			[ProtoMember(1)] private Snapshot m_changesSnapshot;

			// ReSharper disable once UnusedMember.Local
			public ChangesSnapshotMemento()
			{
			}

			public ChangesSnapshotMemento(Snapshot changeSnapshot)
			{
				m_changesSnapshot = changeSnapshot;
			}

			public Snapshot ChangesSnapshot => m_changesSnapshot;
		}
	}
}

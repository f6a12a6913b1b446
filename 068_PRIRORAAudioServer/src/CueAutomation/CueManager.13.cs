using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using PRIRORA.IOActionManagement;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Automation;
using PRIRORA.AudioServer.CommonLibrary;
using PRIRORA.AudioServer.CueMidi;
using PRIRORA.AudioServer.DspSupportLibrary;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.AudioServer.StartupManager;
using PRIRORA.CommandInterpreterLib;
using Fan = PRIRORA.AudioServer.CommonLibrary.Fan;
using PRIRORA.GenericFunctionLib;
using PRIRORA.ProjectLib;
using PRIRORA.ProjectLib.Interfaces;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using PRIRORA.Utils.Prirora.Console.Encoding;
using PRIRORA.Utils.Prirora.Console.KmmZone;
using PRIRORA.Utils.Prirora.Console.LargeFormat;
using PRIRORA.Utils.Prirora.Console.LargeFormat.Encoding;
using PRIRORA.Utils.Prirora.Console.LargeFormat.KmmZone;
using PRIRORA.Utils.Prirora.Console.Processing;
using PRIRORA.AudioServer.CommonLibrary.Exceptions;
using PRIRORA.GenericFunctionLib.Exceptions;
using PRIRORA.Utils.Prirora.Console.LargeFormat.DanteControl;
using Constants = PRIRORA.AudioServer.Automation.Constants;
using System.Collections.Concurrent;

namespace PRIRORA.AudioServer.CueAutomation
{
	/// <summary>
	/// Represents a sequential list of <see cref="Cue"/> objects.
	/// </summary>
	public partial class CueManager : IProjectItem, IProjectCallback, IIOActionProvider, IDisposable, IGrantsDspConnectionPermission
	{
		/// <summary>
		/// Trace sources are static, so every CueManager instance writes to the same named sources;
		/// the suffixed names let info, preview and project output be switched separately from
		/// errors.
		/// </summary>
		private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(nameof(CueManager));
		private static readonly SeverityTraceSource s_infoTrace = new SeverityTraceSource(nameof(CueManager) + "(info)", SourceLevels.Information);
		private static readonly SeverityTraceSource s_previewTrace = new SeverityTraceSource(nameof(CueManager) + ".Preview", SourceLevels.Information);
		private static readonly SeverityTraceSource s_projectTrace = new SeverityTraceSource(nameof(CueManager) + ".Project", SourceLevels.Warning);
		private static readonly SeverityTraceSource s_projectInfoTrace = new SeverityTraceSource(nameof(CueManager) + ".Project(info)", SourceLevels.Information);

		#region CueAutomationData.xsd subtypes
		/// <summary>
		/// Static, so it is shared across all instances rather than held per project.
		/// </summary>
		private static bool s_specialTypesUsed = false;

		/// <summary>
		/// The tag number for fields which need special subtype handling
		/// These must match what is defined in CueAutomationData.xsd
		/// These must all be greater than 100 as the less than 100 numbers are for the standard types as used by CueManagerMemento
		/// </summary>
		public enum SubtypeFieldNumber
		{
			/// <summary>
			/// Subtype not used
			/// </summary>
			None = 0,

			/// <summary>
			/// SnapshotGenericStorageMemento, used by CueProjectMemento
			/// </summary>
			SnapshotGenericStorageMemento = 100,

			/// <summary>
			/// PathFormatterMemento, used by CueProjectMemento
			/// </summary>
			PathFormatterMemento = 101,

			/// <summary>
			/// EffectsRackSlotMemento, used by CueProjectMemento
			/// </summary>
			EffectsRackSlotMemento = 102,

			/// <summary>
			/// MultiAudioProcessingBlockMemento, used by CueProjectMemento
			/// </summary>
			MultiAudioProcessingBlockMemento = 103,
		};

		/// <summary>
		/// Which <see cref="IPrimarySnapshotMemento"/> could be special in use in the current project
		/// </summary>
		private static readonly Dictionary<SubtypeFieldNumber, Type> s_specialISnapshotMementoTypes = new Dictionary<SubtypeFieldNumber, Type>
		{
			{SubtypeFieldNumber.SnapshotGenericStorageMemento,       typeof(SnapshotStorageGenericStorage.SnapshotGenericStorageMemento)},
		};
		#endregion

		/// <summary>
		/// AllPendingChanges and PendingChangesFromPress are the two modes a group edit can run in.
		/// </summary>
		public enum GroupEditMode
		{
			AllPendingChanges,
			PendingChangesFromPress,
		}

		/// <summary>
		/// Each value names one piece of cue manager state whose change has to be pushed out to
		/// listeners.
		/// </summary>
		private enum ItemsToUpdate
		{
			FiringStatus,
			MergeType,
			GroupEdit,
			OperationMode,
			AutoStore,
			AutoId,
			CueList,
			SelectedCue,
			CurrentCue,
			CurrentCueHasChanges,
			AllSkipped,
			SkipBypass,
			BypassTriggerTimes,
			BypassInputActions,
			BypassOutputActions,
			SelectedSceneFileter,
			CrossfadeBypass,
			GroupEditBypass,
			TransitionBypass,
			SelectedSceneCrossfadeFilter,
			GlobalCrossfadeFilter,
			CurrentCueFireProgress,
			CurrentCueTransitionProgress,
			SelectedCueInputActions,
			SelectedCueOutputActions,
			SelectedCueText,
			GlobalFilter,
			UndoFire,
			RecallMode,
			GroupEditAll,
			GoBypass,
			SceneIdBypass,
			LockedStatus,
			PreviewMode,
		}

		#region Autoload

		private abstract class AutoCmd
		{ }

		/// <summary>
		/// Queued fire request; it carries everything needed to fire a cue later, away from the
		/// caller's thread.
		/// </summary>
		private class FireAutoCmd : AutoCmd
		{
			public int CueId { get; set; }

			public FireMode FireMode { get; set; }

			public bool InhibitAutoTransition { get; set; }

			public Snapshot ChangesSnap { get; set; }

			public string Reason { get; set; }

			public ThreadPriority Priority { get; set; }

			public override string ToString()
			{
				// Used in trace output, so the reason is quoted to keep any spaces in it readable.
				return base.ToString() + " CueID:" + CueId + " FireMode:" + FireMode + " InhibitAutoTransition:" + InhibitAutoTransition + " Reason \"" + Reason + "\"";
			}
		}

		private class UndoFireAutoCmd : AutoCmd
		{
		}
		#endregion

		#region Filter optimiser and use control
		private static readonly SeverityTraceSource s_filterTrace = new SeverityTraceSource("SetFilters");

		/// <summary>
		/// This class is used to identify filter settings, in the absence actual filter settings -
		/// which incur quite high overheads in studioman while setting.
		/// Use this instead of looking at <see cref="Snapshot.DistinctFilterIdent"/> because the filter
		/// idents from cues will be a mutiple of 7 values.
		/// Hash code of a snapshot could also be used but extra overhead being hashing.
		/// Disadvantage of this approach is that it doesn't really identify filters, just the situations
		/// that may cause different filter settings, ie cue index and project filters.
		/// For testing we need CueNavigator filters, store scene specific filters and project scene filter.
		/// </summary>
		private struct FilterIdent
		{
			public CueManager.FilterType FilterType { get; set; }
			public int? CueIdForScene { get; set; }
			/// <summary>
			/// This hides object.Equals rather than overriding it, so code that compares through
			/// object or the default struct comparison does not call it.
			/// </summary>
			public bool Equals(object obj)
			{
				if(!(obj is CueManager.FilterIdent))
					return false;
				CueManager.FilterIdent other = (CueManager.FilterIdent)obj;
				if(FilterType != other.FilterType)
					return false;
				// A missing cue id only equals another missing cue id; two filters of the same
				// type differ if one names a cue and the other does not.
				if(CueIdForScene.HasValue != other.CueIdForScene.HasValue)
					return false;
				if(CueIdForScene.HasValue)
				{
					// compiler can't tell that one is not null
					if(other.CueIdForScene.HasValue)
					{
						if(CueIdForScene.Value != other.CueIdForScene.Value)
							return false;
					}
				}
				return true;
			}
			public override string ToString()
			{
				return FilterType + "[" + (CueIdForScene.HasValue ? CueIdForScene.Value.ToString(CultureInfo.InvariantCulture) : "None") + "]";
			}
		}
		/// <summary>
		/// This is a cut-down identifier of the filters set, to make optimisation work better.
		/// The cue index does not alone dictate which filters to set because some fires are
		/// inhibited under some circumstances. When the circumstances may make it skip then
		/// <see cref="FilterType.GlobalAndScene"/> has to be set always, in case it gets inhibited.
		/// <see cref="FilterType.NotSet"/> is the uninitialised value.
		/// </summary>
		private enum FilterType
		{
			/// <summary>
			/// This will match <see cref="FilterType.Project"/> and <see cref="FilterType.ProjectFirstFire"/>
			/// as well as the undiscriminating match.
			/// </summary>
			NotSet,
			Global,
			GlobalAndScene,
			Project,
			ProjectFirstFire,
			GlobalAndRolledScene,
			PreviewScene,
		}

		/// <summary>
		/// The optimiser is stopped before the filters are claimed, so it cannot reapply its own
		/// guess after this caller has finished and released them. Returns false when another user
		/// already holds the filters; the caller must call UnuseFilter only when this returns true.
		/// </summary>
		private bool CheckReapplyAndUseFilter(string caller, FilterSetMode filtSetMode, FilterIdent filtRequired)
		{

			// got to stop the optimiser so it won't re-appply another filter after this finished and freed the permission.
			if(!StopOptimiser())
				s_filterTrace.TraceEvent(TraceEventType.Error, 0, "CheckReapplyAndUseFilter: failed to stop the optimiser.");
			bool filtersUsed = false;
			// The in-use flag is tested and set under one lock, so only one caller can own the
			// filters at a time.
			lock(m_filterSettingsLock)
			{
				if(!m_filtersInUse)
				{
					filtersUsed = true;
					m_filtersInUse = true;
					m_filterUser = caller;
				}
			}
			if(filtersUsed)
			{
				if(CueFireStats != null)
					CueFireStats.BeforeApplyFilter = Environment.TickCount;
				// Reapplying filters is costly, so it is skipped when the filters already set
				// match the ones required.
				if(!FiltersSetMatchesRequired(filtSetMode, filtRequired))
				{
					if(!ReapplyFilter(caller, filtSetMode, filtRequired))
						s_trace.TraceEvent(TraceEventType.Error, 0, "CheckReapplyAndUseFilter: reapply filter failed.");
				}
				if(CueFireStats != null)
					CueFireStats.AfterApplyFilter = Environment.TickCount;
			}
			else
			{
				s_filterTrace.TraceEvent(TraceEventType.Error, 0, "CheckReapplyAndUseFilter: {0} failed as filter is already in use by {1}", caller, m_filterUser);
			}
			return filtersUsed;
		}

		/// <summary>
		/// Releases ownership taken by CheckReapplyAndUseFilter or by the optimiser thread.
		/// </summary>
		private void UnuseFilter()
		{
			lock(m_filterSettingsLock)
			{
				m_filtersInUse = false;
				m_filterUser = null;
			}
		}

		private FilterIdent BestGuessStore()
		{
			// The store guess always includes the current cue's scene, so the filter used to test
			// for inhibition is in place whichever way a store turns out.
			return new FilterIdent { FilterType = FilterType.GlobalAndScene, CueIdForScene = CurrentCueId }; // always set the inhibition testing filter with the myCueSnapshot order being SaveSceneFilter)
		}
		private FilterIdent BestGuessRecall()
		{
			// Falls back to the selected cue unless the selection is sitting on the current cue.
			int nextCueToFire = SelectedCueIndex; // changed if SelectionCueIndex is behind CurrentCue index
			int cueId = SelectedCueId;

			// if the selected cue is the current cue on entry, then see if selected can be advanced, in case it is a mouse click on the select
			if(CurrentCueIndex == SelectedCueIndex)
			{
				// The read lock keeps the list from changing between finding the next index and
				// reading that cue's id.
				using(m_cueListLock.Read("BestGuessRecall"))
				{
					int? next = NextNonSkippedCueIndex(CurrentCueIndex);
					if(next != null)
					{
						nextCueToFire = next.Value;
						cueId = m_cueList[next.Value].UniqueId;
					}
				}
			}
			// Global alone is enough unless a simple fire is allowed, in which case the scene
			// filter is needed as well.
			return new FilterIdent { FilterType = SimpleFireIsOk(CurrentCueIndex, nextCueToFire) ? FilterType.GlobalAndScene : FilterType.Global, CueIdForScene = cueId };
		}
		/// <summary>
		/// Only signals the optimiser thread; the filters themselves are applied on that thread. It
		/// does nothing while loading, while clearing, while an optimisation is running or while
		/// the filters are owned by someone else.
		/// </summary>
		private void OptimiseFilters()
		{
			bool ok = true;
			lock(m_filterSettingsLock)
			{
				// don't bother optimising if it is already optimising with the same filter, or filter is in use
				// note that optimisation thread must set m_optomised after this in a lock
				if(m_optimising)    // don't change the filters if they are being optimised
					ok = false;
				if(m_filtersInUse) // don't change the filters if something else is using them
					ok = false;
			}
			// not when initialising it calling this via SelectCue
			if(m_cueManagerLoading || m_cueManagerClearing)
				ok = false;

			if(ok)
			{
				if(!FiltersSetMatchesRequired(FilterSetMode.Store, BestGuessStore()) || !FiltersSetMatchesRequired(FilterSetMode.Recall, BestGuessRecall()))
				{
					// Signalled only when the store or recall filters that are set differ from the
					// current best guess.
					m_waitForOptimisationNeeded.Set();
				}
			}
		}
		/// <summary>
		/// Background loop that applies the best guess filters ahead of a fire, so that firing a
		/// cue does not pay the cost of setting them. It waits for a signal from OptimiseFilters
		/// and gives way to any fire that is running or shown.
		/// </summary>
		private void FilterOptimiserThread()
		{
			ThreadManager.Add(null);        // let the lifetime manager shut this thread down cleanly
			while(!LifetimeManagement.ApplicationIsShuttingDown)
			{
				m_waitForOptimisationNeeded.WaitOne();
				if(!m_cueManagerLoading && !m_cueManagerClearing)
				{
					if(!Firing() && !FiringIndicated())
					{
						s_filterTrace.TraceEvent(TraceEventType.Information, 0, "OPTIMISER RUNS");
						// Both guesses are taken once, before ownership is claimed, so store and
						// recall work from the same cue state.
						FilterIdent bestGuessStoreFilt = BestGuessStore();
						FilterIdent bestGuessRecallFilt = BestGuessRecall();
						lock(m_filterSettingsLock)
						{
							// m_stopOptimising is cleared before m_optimising is set, so a stop
							// request that arrives after this point is seen by the checks below.
							m_stopOptimising = false;
							m_optimising = true;
						}
						// optimiser maintains ownership of filters until it finished the filter attempt.
						bool filtersUsed = false;
						lock(m_filterSettingsLock)
						{
							if(!m_filtersInUse)
							{
								m_filtersInUse = true;
								m_filterUser = "Optimiser";
								filtersUsed = true;
							}
						}
						if(filtersUsed)
						{
							// m_stopOptimising is checked again before each reapply, so a pending
							// fire is held up by at most one filter change.
							if(!m_stopOptimising && !FiltersSetMatchesRequired(FilterSetMode.Recall, bestGuessRecallFilt))
							{
								lock(m_filterSettingsLock)
								{
									// Records the filter being applied, so other code can tell
									// which filter the optimiser is working on.
									m_optimisingRecallFilter = bestGuessRecallFilt;
								}
								ReapplyFilter("Optimiser", FilterSetMode.Recall, bestGuessRecallFilt);
							}
							if(!m_stopOptimising && !FiltersSetMatchesRequired(FilterSetMode.Store, bestGuessStoreFilt))
							{
								lock(m_filterSettingsLock)
								{
									m_optimisingStoreFilter = bestGuessStoreFilt;
								}
								ReapplyFilter("Optimiser", FilterSetMode.Store, bestGuessStoreFilt);
							}
							lock(m_filterSettingsLock)
							{
								// NotSet is written back once applying is finished, so no
								// optimiser target is left recorded.
								m_optimisingStoreFilter = new FilterIdent { FilterType = FilterType.NotSet };
								m_optimisingRecallFilter = new FilterIdent { FilterType = FilterType.NotSet };
							}
							UnuseFilter();
						}
						lock(m_filterSettingsLock)
						{
							m_optimising = false;
							m_stopOptimising = false;
						}
						s_filterTrace.TraceEvent(TraceEventType.Information, 0, "OPTIMISER COMPLETES");
					}
				}
			}
		}

		/// <summary>
		/// Just sets filters to the best guess (assumes cue manager is up)
		/// </summary>
		private void SetFiltersToBestGuess()
		{
			// Filters are claimed and released straight away, so nothing holds on to them after
			// this returns.
			if(CheckReapplyAndUseFilter("Optimise recall", FilterSetMode.Recall, BestGuessRecall()))
			{
				UnuseFilter();
			}
			if(CheckReapplyAndUseFilter("Optimise store", FilterSetMode.Store, BestGuessStore()))
			{
				UnuseFilter();
			}
		}

		/// <summary>
		/// NotSet never matches a required filter, so the next check always reapplies.
		/// </summary>
		private void InvalidateFilters()
		{
			m_storeFilterSet = new FilterIdent { FilterType = FilterType.NotSet };
			m_recallFilterSet = new FilterIdent { FilterType = FilterType.NotSet };
		}
		#endregion Filter optimiser and use control
	}
}

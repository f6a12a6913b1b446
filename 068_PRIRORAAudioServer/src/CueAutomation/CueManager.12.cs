using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.ProjectLib;
using PRIRORA.ProjectLib.Interfaces;
using PRIRORA.GenericFunctionLib;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.Owner;
using PRIRORA.Severity;
using PRIRORA.Utils.Crc;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.GainConstraints;
using PRIRORA.AudioServer.SessionState;
using PRIRORA.Utils.Prirora.Console.Midi.Support;
using PRIRORA.Utils.Prirora.Console.Processing;
using PRIRORA.AudioServer.SceneEditorMemo;
using PRIRORA.Utils.Prirora.Console.Session;
using PRIRORA.Utils.Prirora.Console.Layout;
using PRIRORA.Utils.Prirora.Console;
using PRIRORA.IOActionManagement;
using PRIRORA.GenericFunctionLib.Mics;
using PRIRORA.GenericFunctionLib.Mics.Assignments;
using PRIRORA.GenericFunctionLib.Conductors;

namespace PRIRORA.AudioServer.CueAutomation
{
	public partial class CueManager : IProjectItem, IProjectCallback, IIOActionProvider, IDisposable, IGrantsDspConnectionPermission
	{
		bool IProjectItem.CheckValidDataVersion(int dataMajorVer)
		{
			// Data with a major version equal to or older than this item's is accepted; only newer
			// data is rejected.
			return dataMajorVer <= ((IProjectItem)this).DataMajorVersion();
		}

		///Used for loading old projects - is like RecallUntransferableSnapshot
		private void RecallSnapshotForOldProjectLoad(int cueIndex, Snapshot changesSnap)
		{
			// The optimiser is stopped first so it cannot apply its own filter while the project
			// filter is in use; its result is not checked here.
			StopOptimiser();
			using (m_cueListLock.Write("RecallSnapshotForOldProjectLoad"))
			{
				bool filterSet = false;
				try
				{
					// filterSet records whether the filter was taken, so the finally block
					// releases it only in that case.
					filterSet = CheckReapplyAndUseFilter("RecallProjectSnapshot", FilterSetMode.Recall,
						new FilterIdent() { FilterType = FilterType.ProjectFirstFire });

					//...setup the scene filter so that missing items won't be stored outside of old files.
					PerSceneFilter origCueFilter = (PerSceneFilter)m_cueList[cueIndex].Scene.Filter.Clone();
					// Makes recall cover exactly what is stored while the rolled-up snapshot is
					// built.
					m_cueList[cueIndex].Scene.Filter.SetRecallToMatchStore();

					//...create the snapshot
					CreateRolledUpSnapshots(cueIndex);
					Snapshot snap = m_cueList[cueIndex].RolledUpSnapshot;
					if (snap == null)
					{
						s_projectTrace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
							"RecallSnapshotForOldProjectLoad: Rolling up failed!");
					}
					//...restore the scene filter
					m_cueList[cueIndex].Scene.Filter.ConfigureFromSceneFilterValueEventArgs(
						origCueFilter.GetSceneFilterValueEventArgs(false, false));

					// Each recall gets a new stats object, with the fire start time taken from the
					// tick count.
					CueFireStats = new CueFireStats() { FireBegin = Environment.TickCount };
					Singleton<SnapshotManager>.Instance.FireAsCurrentSnapshot(snap, m_cueList[cueIndex].Scene, FireMode.InstantFire, CueFireStats, null, null, m_projectFirstFireFilter, changesSnap, ThreadPriority.BelowNormal);

					// Polls until the fire completes, so the write lock and the project filter
					// stay held for the whole recall.
					while (Singleton<SnapshotManager>.Instance.Firing())
					{
						Thread.Sleep(1);
					}
				}
				catch (Exception ex)
				{
					s_projectTrace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "RecallSnapshotForOldProjectLoad: Problem recalling Snapshot on project load {0}", ex);
					// Rethrown after logging so the project load sees the failure; the finally
					// block still releases the filter.
					throw;
				}
				finally
				{
					if (filterSet)
					{
						UnuseFilter();
					}
				}
			}
		}

		/// <param name="automationVersion">returns the automation version that this is for, must be used with UpgradeVersionedPartialSnapshot</param>
		public Snapshot TakeNewDowngradedVersionedPartialSnapshot(out Int32 automationVersion, AssignerRegularity regularity, int? regular, params AutoSection[] sections)
		{
			// The version returned is the same minor version the snapshot is downgraded to, so
			// passing it to UpgradeVersionedPartialSnapshot with the same sections brings the
			// contents back.
			automationVersion = CurrentIProjectItemMinorVersion;
			Snapshot snap = Singleton<SnapshotManager>.Instance.TakeNewPartialSnapshot(regularity, regular, sections);
			snap.AllUpgradeDowngrade(UpgradeDowngrade.Downgrade, CurrentIProjectItemMinorVersion,
				new List<UpgradeDowngradeMetadata>() { new PartialSnapshotUpgradeDowngradeMetadata(sections) });
			return snap;
		}

		/// <param name="automationVersion">automation version that snapshot contents came from</param>
		public void UpgradeVersionedPartialSnapshot(int automationVersion, Snapshot snap, params AutoSection[] sections)
		{
			// The sections must match those used when the snapshot was taken, because the metadata
			// tells the upgrade which sections the partial snapshot holds.
			snap.AllUpgradeDowngrade(UpgradeDowngrade.Upgrade, automationVersion,
				new List<UpgradeDowngradeMetadata>() { new PartialSnapshotUpgradeDowngradeMetadata(sections) });
		}

		public void FirePartialSnapshot(Snapshot snap, ISnapshotFilter recallFilter = null)
		{
			Singleton<SnapshotManager>.Instance.FirePartialSnapshot(snap, recallFilter);
			// The fire may have changed console state, so a pending-changes check is requested
			// afterwards.
			TriggerCheckForPendingChanges();
		}

		private void InitialiseFilters()
		{
			m_globalFilterDefaults = new PerSceneFilter();
			// The defaults are configured before the live global filter is built from them, so it
			// starts with every hidden and disabled section.
			ConfigureGlobalDefaultHiddenAndDisabledSections(m_globalFilterDefaults);
						
			m_globalFilter = new PerSceneFilter(m_globalFilterDefaults);
			m_globalFilter.DisplayChanged += FlagGlobalFilterDisplayHasChanged;
			m_globalFilter.FilterChanged += FlagGlobalFilterHasChanged;
			// Both handlers are called once by hand so displays, the save flag and the
			// pending-change check reflect the initial filter without waiting for a change event.
			FlagGlobalFilterDisplayHasChanged();
			FlagGlobalFilterHasChanged();

			///Scene Filter Defaults
			m_sceneFilterDefaults = new PerSceneFilter();
			ConfigureSceneDefaultHiddenAndDisabledSections(m_sceneFilterDefaults);

			//Preview Scene Filter Defaults
			m_previewSceneFilter = new PerSceneFilter();
			// The preview filter starts with every section off, so a preview stores and recalls
			// nothing until it is set up.
			m_previewSceneFilter.ClearAllToFalse();

			if (Options.Options.HasAutomationProtectFilter)
			{
				m_protectFilter = new ProtectFilter();
				m_globalAndProtectFilter = new FilterCombiner(m_globalFilter, null);
				((FilterCombiner)m_globalAndProtectFilter).SetSecondaryFilter(m_protectFilter);
				m_globalAndProtectFilter.FilterChanged += FlagGlobalAndProtectFilterHasChanged;
			}
			else
			{
				// Without a protect filter the global filter is used directly, and the combiners
				// below see its changes through their own events.
				m_globalAndProtectFilter = m_globalFilter;
				m_globalAndProtectFilter.FilterChanged += FlagGlobalAndProtectFilterHasChanged;
			}
			// All three combiners share the global-and-protect filter as their primary, which is
			// why it must exist before they are built. Each one gets its scene filter later as a
			// secondary.
			m_currentCueFilterCombiner = new FilterCombiner(m_globalAndProtectFilter, null);
			m_currentCueFilterCombiner.FilterChanged += FlagCurrentCueFilterCombinerHasChanged;
			m_applyingFilterCombiner = new FilterCombiner(m_globalAndProtectFilter, null);
			m_applyingFilterCombiner.FilterChanged += FlagApplyingFilterCombinerHasChanged;
			m_rolledSceneFilterCombiner = new FilterCombiner(m_globalAndProtectFilter, null);
			m_rolledSceneFilterCombiner.FilterChanged += InvalidateGlobalAndRolledSceneFilter;

			///The Project Filter takes effect after the load has finished if present
			///this is used so that things such as paths don't start failing because
			///the project is loaded into a pre-existing config. So the paths and other 
			///remote resources are allocated BEFORE the project is loaded
			m_projectFilter = new GlobalFilter(null);

			///The project filter used to reference a file - that could be unavailable and our
			///project load sometimes involves expanding a config that is just about to be
			///loaded - any references to existing items would be broken this way
			m_projectFirstFireFilter = new GlobalFilter(null);
			if (Options.Options.HasSnapshottedPathFormat)
			{
				// Paths and effects are left out of the first recall after a project load, so the
				// resources already set up by the running config are not replaced.
				m_projectFirstFireFilter.SetSectionRecall(AutoSection.Map, false); 
			}
			if( Options.Options.HasEffectsRack )
			{
				m_projectFirstFireFilter.SetSectionRecall(AutoSection.FX, false);
			}

			// Used to not save anything that is not automatic so that we can avoid 
			// automatically expanding the config layout - this also avoids any paths
			// loaded in the config file from being taken as they are not used later on
			// when the actual effects are used to load stuff - in this way we leave the
			// cue manager up to the changes made by the effect load only. Note that the 
			// effects that save/load the presets in the config layout get their data out
			// using a different mechanism - that doesn't involve the snapshot manager as yet
			m_projectSaveChangesFilter = new GlobalFilter(null);
			///And we don't need to save the paths
			if (Options.Options.HasSnapshottedPathFormat)
			{
				// The matching sections are also left out of project save, so a later load never
				// carries them.
				m_projectSaveChangesFilter.SetSectionStore(AutoSection.Map, false);
			}
			if (Options.Options.HasEffectsRack)
			{
				m_projectSaveChangesFilter.SetSectionStore(AutoSection.FX, false);
			}
		}

		private void ConfigureGlobalDefaultHiddenAndDisabledSections(PerSceneFilter globalDefaultFilter)
		{
			if (Options.Options.HasSnapshottedPathFormat)
			{
				globalDefaultFilter.HideSectionFromUser(AutoSection.Map);
				globalDefaultFilter.SetSectionStore(AutoSection.Map, false);
				globalDefaultFilter.SetSectionRecall(AutoSection.Map, false);
			}

			if (Options.Options.HasEffectsRack)
			{
				globalDefaultFilter.HideSectionFromUser(AutoSection.FX);
				globalDefaultFilter.SetSectionStore(AutoSection.FX, false);
				globalDefaultFilter.SetSectionRecall(AutoSection.FX, false);

				//version 35
				globalDefaultFilter.HideSectionFromUser(AutoSection.EffectBusMap);
				globalDefaultFilter.SetSectionStore(AutoSection.EffectBusMap, false);
				globalDefaultFilter.SetSectionRecall(AutoSection.EffectBusMap, false);
			}

			if (!Options.Options.DisplayAutoFiltersForLabels)
			{
				globalDefaultFilter.HideSectionFromUser(AutoSection.Label);
				if (Options.Options.IsInlineConsole)
				{
					globalDefaultFilter.HideSectionFromUser(AutoSection.GroupsSnapshotted);
					globalDefaultFilter.HideSectionFromUser(AutoSection.StripIdentificationSnapshotted);
				}
			}
			/// always configure as not stored/recalled
			globalDefaultFilter.SetSectionStore(AutoSection.Label, false);
			globalDefaultFilter.SetSectionRecall(AutoSection.Label, false);
			if( Options.Options.IsInlineConsole )
			{
				globalDefaultFilter.SetSectionStore( AutoSection.GroupsSnapshotted, false );
				globalDefaultFilter.SetSectionRecall( AutoSection.GroupsSnapshotted, false );

				globalDefaultFilter.SetSectionStore( AutoSection.StripIdentificationSnapshotted, false );
				globalDefaultFilter.SetSectionRecall( AutoSection.StripIdentificationSnapshotted, false );

			}

			globalDefaultFilter.SetSectionStore(AutoSection.OptimisedGainAdjust, false);
			globalDefaultFilter.SetSectionRecall(AutoSection.OptimisedGainAdjust, false);

			if (Options.Options.DisplayAutoFiltersForVcaGrouping)
			{
				// When VCA grouping filters are shown, group definitions stay storable but are not
				// recalled by default.
				globalDefaultFilter.SetSectionRecall(AutoSection.GroupDefinitions, false);
			}
			else
			{
				// Otherwise the section is both hidden from the user and disabled.
				HideAndDisableSection(globalDefaultFilter, AutoSection.GroupDefinitions);
			}

			globalDefaultFilter.HideSectionFromUser(AutoSection.Machine);
			// always configure as not stored/recalled
			globalDefaultFilter.SetSectionStore(AutoSection.Machine, false);
			globalDefaultFilter.SetSectionRecall(AutoSection.Machine, false);

			if (Options.Options.HasTonePaths)
			{
				// Regularity settings act on every assigner of that regularity, not on a single
				// section.
				globalDefaultFilter.SetRegularityStore(AssignerRegularity.TonePath, false);
				globalDefaultFilter.SetRegularityRecall(AssignerRegularity.TonePath, false);
			}
			if (Options.Options.HasTalkbackPaths)
			{
				globalDefaultFilter.SetRegularityStore(AssignerRegularity.TalkbackPath, false);
				globalDefaultFilter.SetRegularityRecall(AssignerRegularity.TalkbackPath, false);
			}

			if (Options.Options.HasIdentPaths)
			{
				globalDefaultFilter.SetRegularityStore(AssignerRegularity.IdentPath, false);
				globalDefaultFilter.SetRegularityRecall(AssignerRegularity.IdentPath, false);
			}

			if (Options.Options.HasFunctionPersistentLinks)
			{
				globalDefaultFilter.SetRegularityStore(AssignerRegularity.FunctionPersistent, false);
				globalDefaultFilter.SetRegularityRecall(AssignerRegularity.FunctionPersistent, false);

				// Depecated in version 34 since these connectors should always be considered on
				// but other filters around them remain as per above (e.g. do not recall/store them)
				globalDefaultFilter.SetSectionStore(AutoSection.ElementLinkManager, false);
				globalDefaultFilter.SetSectionRecall(AutoSection.ElementLinkManager, false);

				if (!Options.Options.DisplayAutoFiltersForPathLinking)
				{
					globalDefaultFilter.HideSectionFromUser(AutoSection.ElementLinkManager);
				}
			}

			if (Options.Options.HasPathLive)
			{
				globalDefaultFilter.HideSectionFromUser(AutoSection.ConductorMapping);
				globalDefaultFilter.SetSectionStore(AutoSection.ConductorMapping, false);
				globalDefaultFilter.SetSectionRecall(AutoSection.ConductorMapping, false);
			}
		}

		/// <summary>
		/// Configures that most recent changes as known by the session since the last time
		/// the auto has had any changes. Do not need to do any updates to other components tracking
		/// this data.
		/// </summary>
		private void FlagGlobalFilterHasChanged()
		{
			// A real filter change affects what is saved, so the project is marked dirty; a
			// display-only change below does not do this.
			RequestUpdateDisplays(ItemsToUpdate.GlobalFilter, ItemsToUpdate.SelectedSceneCrossfadeFilter);
			NeedToSave = true;
			TriggerCheckForPendingChanges();
		}

		private void FlagGlobalFilterDisplayHasChanged()
		{
			// Coalesced with a 50 ms delay and no change of state, so bursts of display changes
			// lead to one refresh.
			RequestUpdateDisplays(new HashSet<ItemsToUpdate> { 
				ItemsToUpdate.GlobalFilter, ItemsToUpdate.GlobalCrossfadeFilter,
				ItemsToUpdate.SelectedSceneCrossfadeFilter},
				changeState: false,
				delayMilliSecs: 50);
			TriggerCheckForPendingChanges();	
		}

		/// <summary>
		/// If the current Cue's filter has changed then clear the Store and/or Recall filter settings
		/// if that is currently a GlobalAndScene filter to the current cue - this will cause the filter
		/// to be reapplied to the current cue's filter instance as soon as the cue manager is idle
		/// </summary>
		private void FlagCurrentCueFilterCombinerHasChanged()
		{
			s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, 
				"FlagCurrentCueFilterCombinerHasChanged: Store {0} Recall {1}",
				m_storeFilterSet.FilterType, m_recallFilterSet.FilterType);

			int currentCueId = CurrentCueId;
			lock (m_filterSettingsLock)
			{
				// Marks any ReapplyFilter running at this moment as stale, even when neither ident
				// is cleared below.
				m_invalidateDuringSet = true;
				// Only an ident that names the current cue depends on the current-cue combiner;
				// idents for other cues or other filter types are left as they are.
				if ((m_storeFilterSet.FilterType == FilterType.GlobalAndScene) && 
					 m_storeFilterSet.CueIdForScene.HasValue &&
					 (m_storeFilterSet.CueIdForScene.Value == currentCueId))
				{
					s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
						"FlagCurrentCueFilterCombinerHasChanged: Clears store filter");
					m_storeFilterSet = new FilterIdent()
					{
						FilterType = FilterType.NotSet
					};
				}
				if ((m_recallFilterSet.FilterType == FilterType.GlobalAndScene) && 
					  m_recallFilterSet.CueIdForScene.HasValue &&
					  (m_recallFilterSet.CueIdForScene.Value == currentCueId))
				{
					s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
						"FlagCurrentCueFilterCombinerHasChanged: Clears recall filter");
					m_recallFilterSet = new FilterIdent()
					{
						FilterType = FilterType.NotSet
					};
				}
			}

			NeedToSave = true;
			TriggerCheckForPendingChanges();
		}

		private void FlagApplyingFilterCombinerHasChanged()
		{
			s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
				"FlagApplyingFilterCombinerHasChanged: Store {0} Recall {1}",
				m_storeFilterSet.FilterType, m_recallFilterSet.FilterType);

			lock (m_filterSettingsLock)
			{
				m_invalidateDuringSet = true;
				// Compared with the cue ids recorded when the applying combiner was last given a
				// scene filter; a zero id never matches, so no ident is cleared.
				if ((m_storeFilterSet.FilterType == FilterType.GlobalAndScene) &&
					 m_storeFilterSet.CueIdForScene.HasValue &&
					 (m_storeFilterSet.CueIdForScene.Value == m_applyingFilterCombinersStoreScenesCueId))
				{
					s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
						"FlagApplyingFilterCombinerHasChanged: Clears store filter.");
					m_storeFilterSet = new FilterIdent()
					{
						FilterType = FilterType.NotSet
					};
				}
				if ((m_recallFilterSet.FilterType == FilterType.GlobalAndScene) &&
					  m_recallFilterSet.CueIdForScene.HasValue &&
					  (m_recallFilterSet.CueIdForScene.Value == m_applyingFilterCombinersRecallScenesCueId))
				{
					s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
						"FlagApplyingFilterCombinerHasChanged: Clears recall filter.");
					m_recallFilterSet = new FilterIdent()
					{
						FilterType = FilterType.NotSet
					};
				}
			}

			NeedToSave = true;
			TriggerCheckForPendingChanges();
		}

		private void FlagGlobalAndProtectFilterHasChanged()
		{
			s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
				"FlagGlobalAndProtectFilterHasChanged: Store {0} Recall {1}",
				m_storeFilterSet.FilterType, m_recallFilterSet.FilterType);
			lock (m_filterSettingsLock)
			{
				m_invalidateDuringSet = true;
				// GlobalAndScene and GlobalAndRolledScene also contain this filter through their
				// combiners, but their own combiners raise separate change events, so only plain
				// Global idents are cleared here.
				if (m_storeFilterSet.FilterType == FilterType.Global)
				{
					s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, 
						"FlagGlobalAndProtectFilterHasChanged: Clears store filter.");
					m_storeFilterSet = new FilterIdent() { FilterType = FilterType.NotSet };
				}
				if (m_recallFilterSet.FilterType == FilterType.Global)
				{
					s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
						"FlagGlobalAndProtectFilterHasChanged: Clears recall filter.");
					m_recallFilterSet = new FilterIdent() { FilterType = FilterType.NotSet };
				}
			}
			// NeedToSave is not set here; the global filter's own handler already sets it.
			TriggerCheckForPendingChanges();
		}

		private void InvalidateGlobalAndRolledSceneFilter()
		{
			lock (m_filterSettingsLock)
			{
				m_invalidateDuringSet = true;
				// Invoked when the rolled-scene combiner changes; only idents that used that
				// combiner are cleared.
				if (m_storeFilterSet.FilterType == FilterType.GlobalAndRolledScene)
				{
					m_storeFilterSet = new FilterIdent() { FilterType = FilterType.NotSet };
				}
				if (m_recallFilterSet.FilterType == FilterType.GlobalAndRolledScene)
				{
					m_recallFilterSet = new FilterIdent() { FilterType = FilterType.NotSet };
				}
			}
			TriggerCheckForPendingChanges();
		}

		private bool FiltersSetMatchesRequired(FilterSetMode filtSetMode, FilterIdent filtRequired)
		{
			bool ok1 = true;
			bool ok2 = true;
			lock (m_filterSettingsLock)
			{
				// A mode that is not requested counts as matching, so a recall-only check ignores
				// the store ident. When both modes are requested, both idents must equal the
				// required one.
				if (filtSetMode.IsStore())
				{
					ok1 = m_storeFilterSet.Equals(filtRequired);
				}
				if (filtSetMode.IsRecall())
				{
					ok2 = m_recallFilterSet.Equals(filtRequired);
				}
			}
			return ok1 && ok2;
		}

		/// <summary>
		/// Check whether the filter settings are correct and reset the filter to the correct settings as
		/// required and if allowed. It is a good idea to check the state of the other optimisation as well.
		/// </summary>
		/// <param name="filtSetMode"></param>
		/// <param name="filtRequired"></param>
		/// <returns>Whether the filter was applied</returns>
		private bool ReapplyFilter(string caller, FilterSetMode filtSetMode, FilterIdent filtRequired)
		{
			if (s_filterTrace.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Information))
			{
				s_filterTrace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
					"ReapplyFilter: for {0} store is {1} recall is {2} setmode {3} required {4}",
					caller, m_storeFilterSet, m_recallFilterSet, filtSetMode, filtRequired);
			}

			///The filter can be invalidated by us in certain things are true - we need to check whether the
			///point in time filter is still valid - once it's changed we need to try again.
			bool result = false;
			lock (m_filterSettingsLock)
			{
				// Cleared before applying and checked again afterwards. Any change handler that
				// fires meanwhile sets this flag, so a filter that went stale during the apply is
				// not recorded as set.
				m_invalidateDuringSet = false;
			}

			if (filtRequired.FilterType == FilterType.Global)
			{
				result = Singleton<SnapshotManager>.Instance.ApplyFilter(m_globalAndProtectFilter, filtSetMode);				
			}
			else if( filtRequired.FilterType == FilterType.Project )
			{
				result = Singleton<SnapshotManager>.Instance.ApplyFilter(m_projectFilter, filtSetMode);
			}
			else if (filtRequired.FilterType == FilterType.ProjectFirstFire)
			{
				result = Singleton<SnapshotManager>.Instance.ApplyFilter(m_projectFirstFireFilter, filtSetMode);
			}
			else if (filtRequired.FilterType == FilterType.PreviewScene)
			{
				result = Singleton<SnapshotManager>.Instance.ApplyFilter(m_previewSceneFilter, filtSetMode);
			}
			else if (filtRequired.FilterType == FilterType.GlobalAndRolledScene)    
			{
				// Only the message is logged here; the apply below still goes ahead.
				if (filtSetMode.IsStore())
				{
					s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
					"ReapplyFilter: Should not set filter {0} for {1} as it's only valid for Recall.",
					filtRequired.FilterType, filtSetMode);
				}
				
				if (filtRequired.CueIdForScene.HasValue)
				{
					PerSceneFilter filt;
					int cueId;
					// The filter and its cue id are read together under the lock so they always
					// belong to the same roll-up; the apply itself then runs outside the lock.
					lock (m_rolledSceneFilterLock)
					{
						filt = m_rolledSceneFilter;
						cueId = m_rolledSceneFilterCueId;
					}
					// A rolled filter built for another cue must not be applied; the ident then
					// stays NotSet.
					if (filtRequired.CueIdForScene.Value == cueId)
					{
						if (filt != null)
						{
							m_rolledSceneFilterCombiner.SetSecondaryFilter(filt);
							if (s_trace.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Information))
							{
								ShowFilterExcerpt("..Apply rolled Filter:", filt);
								ShowFilterExcerpt("..Through combiner:", m_rolledSceneFilterCombiner);
							}
							result =Singleton<SnapshotManager>.Instance.ApplyFilter(m_rolledSceneFilterCombiner,filtSetMode);
						}
						else
						{
							s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
								"ReapplyFilter: cannot apply {0} as there is no rolled up filter", filtRequired);
						}
					}
					else
					{
						s_filterTrace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
								"ReapplyFilter: cannot apply {0} as have wrong ID for filter", filtRequired);
					}
				}
				else
				{
					s_filterTrace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
								"ReapplyFilter: cannot apply {0} as there is no cue ID specified", filtRequired);
				}
			}
			else if (filtRequired.FilterType == FilterType.GlobalAndScene)
			{
				// While the optimiser is being stopped, a scene filter is not applied and result
				// stays false, so the ident is left NotSet.
				if (!m_stopOptimising)
				{
					if (filtRequired.CueIdForScene.HasValue)
					{
						if (filtRequired.CueIdForScene.Value == CurrentCueId)
						{
							result = Singleton<SnapshotManager>.Instance.ApplyFilter(m_currentCueFilterCombiner, filtSetMode);
							if (filtSetMode.IsStore())
							{
								// The applying combiner no longer serves this mode, so zero here
								// keeps its change handler from clearing an ident that now belongs
								// to the current-cue combiner.
								m_applyingFilterCombinersStoreScenesCueId = 0;
							}
							if (filtSetMode.IsRecall())
							{
								m_applyingFilterCombinersRecallScenesCueId = 0;
							}
						}
						else
						{
							var cue = FindCueByUniqueId(filtRequired.CueIdForScene.Value);
							if (cue != null)
							{
								m_applyingFilterCombiner.SetSecondaryFilter(cue.Scene.Filter);
								if (filtSetMode.IsStore())
								{
									// Records which cue's scene filter the applying combiner
									// holds, so FlagApplyingFilterCombinerHasChanged clears only
									// the ident that depends on it.
									m_applyingFilterCombinersStoreScenesCueId = cue.UniqueId;
								}
								if (filtSetMode.IsRecall())
								{
									m_applyingFilterCombinersRecallScenesCueId = cue.UniqueId;
								}
								result = Singleton<SnapshotManager>.Instance.ApplyFilter(m_applyingFilterCombiner, filtSetMode);
							}
							else
							{
								s_filterTrace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
									"ReapplyFilter: cannot apply {0} as cannot find index for this Cue", filtRequired);
							}
						}
					}
					else
					{
						s_filterTrace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
							"ReapplyFilter: cannot apply {0} as there is no cue ID specified", filtRequired);
					}
				}
			}
			else
			{
				s_filterTrace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
					"ReapplyFilter: does not know what to do for filter type {0}", filtRequired.FilterType);
			}
			
			lock (m_filterSettingsLock)
			{
				if (m_invalidateDuringSet)
				{
					s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
						"ReapplyFilter: Invalidate during set.");
					// Reporting failure makes the recorded ident NotSet below, so the next check
					// sees a mismatch and applies the filter again.
					result = false;	//...filter invalidated while applying
				}
				if (filtSetMode.IsStore())
				{
					// On failure the ident becomes NotSet rather than keeping the old value, so
					// FiltersSetMatchesRequired can never report a filter that was not fully
					// applied.
					m_storeFilterSet = result ? filtRequired : new FilterIdent() { FilterType = FilterType.NotSet };
				}
				if (filtSetMode.IsRecall())
				{
					m_recallFilterSet = result ? filtRequired : new FilterIdent() { FilterType = FilterType.NotSet };
				}
			}
			
			if (result)
			{
				TriggerCheckForPendingChanges();
			}
			
			s_filterTrace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
					"Reapplied store is {0} recall is {1}", m_storeFilterSet, m_recallFilterSet);

			return result;
		}

		/// <summary>
		/// If the optimiser is running attempts to take control of the filter set by stopping optimising.
		/// Returns whether it was able to stop optimising. If returns true the caller may
		/// make changes until they have finished - then they must call CheckReapplyAndUseFilter() again.
		/// </summary>
		private bool StopOptimiser()
		{
			if (m_optimserThread == null)
			{
				// With no optimiser thread there is nothing to contend with, so the caller always
				// gets control.
				return true;    //...optimiser doesn't exist
			}

			bool ok = true;

			///If the optimisation thread is about to set a filter we need to change it's priority to be
			///higher and force it to stop so that we can set a new filter without the old filter
			///fighting against us - we tell the optimiser thread to stop and we wait until this has completed.
			///Note that the optimiser itself may reapply a filter after doing above impression and
			///we don't want to try to stop it - we want to wait for it to finish starting/ending - so
			///we always complete the optimise by calling CheckReapplyDecision and checking for stop.

			///Note that we will check whether we need to set a filter immediately after we've made
			///sure the optimiser is not running so if there is a clash this routine will
			///exit quickly with the flag's set so that the optimiser will start again
			bool stopOptimising = false;
			ThreadPriority? previousPriority = null;
			try
			{
				///Ensure that the other thread gets to run because otherwise omitting to 
				///set a filter could take for ever on slow PC
				previousPriority = m_optimserThread.Priority;
				// Raised so the optimiser thread gets CPU time to notice the stop request;
				// otherwise the wait below could be long on a slow machine. The finally block
				// always restores the previous priority, even if something throws.
				m_optimserThread.Priority = ThreadPriority.AboveNormal;
				lock (m_filterSettingsLock)
				{
					// m_stopOptimising is set and StopApplyFilter is called under the same lock
					// the optimiser uses, so it cannot start a new apply between the check and the
					// request.
					if (m_optimising)
					{
						m_stopOptimising = true;
						Singleton<SnapshotManager>.Instance.StopApplyFilter();
						stopOptimising = true;
					}
				}

				if (stopOptimising)
				{
					///wait until optimiser has really stopped
					int startWaiting = Environment.TickCount;
					bool timedOut = false;
					while (m_optimising && !timedOut)
					{
						Thread.Sleep(10);
						// Gives up after about 4000 ms of 10 ms polls and returns false; the
						// caller then cannot assume it controls the filter set.
						timedOut = Environment.TickCount - startWaiting > 4000;
					}

					if (timedOut)
					{
						s_filterTrace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
							"StopOptimiser: timed out waiting for optimising to finish.");
						ok = false;
					}
					if (s_filterTrace.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Information))
					{
						s_filterTrace.TraceEvent(System.Diagnostics.TraceEventType.Information,0,
							"WAITED {0} for the optimiser to stop.", Environment.TickCount-startWaiting);
					}
				}
			}
			finally
			{
				if (previousPriority.HasValue)
				{
					m_optimserThread.Priority = previousPriority.Value;
				}
			}
			return ok;
		}
	}
}

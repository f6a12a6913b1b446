/*
 * Keeps a table of preset sections, each row holding a store and a recall check cell, in step with
 * store and recall dictionaries pushed by the assigner. Load registers an assigner control; each
 * DisplayChanged event replaces both dictionaries and rebuilds the table on the UI thread. A user
 * edit to a cell raises PropertyChanged, which reads the whole table back into two dictionaries
 * and sends them through the same control. The selected file metadata, the allowed sections and
 * the arg builder decide which cells are enabled, which recall cells are imposed, and the load,
 * save and conversion flags. UpdateCommandStates recomputes those flags after each change, and
 * syncRoot guards the table.
 */
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.ViewModel.Presets
{
	public class PathPresetsFilterViewModel : ContainerViewModel
	{
		/// <summary>
		/// ImposeTrue marks a recall cell set by the selected file (whole path, or a filter implied
		/// by a saved equaliser), not by the user. SendFilters reports only True as selected, so an
		/// imposed cell is sent as false.
		/// </summary>
		public enum FilterState
		{
			False,
			True,
			ImposeTrue
		}

		/// <summary>
		/// Tells which column a bool cell sits in; only recall cells have their value re-derived
		/// when edited.
		/// </summary>
		public enum FilterType
		{
			Store,
			Recall
		}

		/// <summary>
		/// The header row uses these same strings as its cell text.
		/// </summary>
		private const string SectionColumn = "Section";

		private const string StoreColumn = "Store";

		private const string RecallColumn = "Recall";

		/// <summary>
		/// Null until the first filters arrive from the assigner; several methods return early
		/// while it is null.
		/// </summary>
		private ObservableDataTable filterDataTable;

		private AutoEventAssignerControl filtersControl;

		/// <summary>
		/// Last dictionary received from the assigner. The table has a row only for the keys
		/// present in both this and recallFilters.
		/// </summary>
		private Dictionary<PresetUISection, bool> storeFilters;

		private Dictionary<PresetUISection, bool> recallFilters;

		private PathPresetFileMetadata selectedFileMetadata;

		/// <summary>
		/// Guards the table reference and every walk over its rows.
		/// </summary>
		private readonly object syncRoot = new object();

		/// <summary>
		/// Starts as every PresetUISection value, so rows are enabled by this rule until
		/// RestrictAvailableSections narrows the list.
		/// </summary>
		private readonly List<PresetUISection> availableSections = new List<PresetUISection>();

		private readonly PathPresetsArgBuilder argBuilder;

		private bool canLoadPreset;

		private bool canSavePreset;

		private bool isWholePathPreset;

		private bool isEqualiserPreset;

		private bool isPathPresetSectionSelected;

		/// <summary>
		/// Cached by RestrictAvailableSections; used to offer conversion into the one allowed
		/// dynamics slot.
		/// </summary>
		private bool portDynamics1Allowed;

		private bool portDynamics2Allowed;

		private bool canConvertDynamics1To2;

		private bool canConvertDynamics2To1;

		private bool dynamicsConversionRequested;

		/// <summary>
		/// Re-entrancy guard set while UpdateRecallCellValue writes CellValue, so the
		/// PropertyChanged that follows neither sends filters nor recurses.
		/// </summary>
		private bool updatingRecallCell;

		/// <summary>
		/// Raised only when CanLoadPreset, CanSavePreset or DynamicsConversionRequested actually
		/// changes value.
		/// </summary>
		public event EventHandler FilterOptionsChanged;

		public ObservableDataTable PathPresetsFilterDataTable
		{
			get
			{
				lock (syncRoot)
				{
					return filterDataTable;
				}
			}
			// Only the assignment is locked; the change notification is raised after the lock is
			// released.
			private set
			{
				lock (syncRoot)
				{
					filterDataTable = value;
				}
				OnPropertyChanged("PathPresetsFilterDataTable");
			}
		}

		public bool CanLoadPreset
		{
			get
			{
				return canLoadPreset;
			}
			private set
			{
				if (canLoadPreset != value)
				{
					canLoadPreset = value;
					OnPropertyChanged("CanLoadPreset");
					RaiseFilterOptionsChanged();
				}
			}
		}

		public bool CanSavePreset
		{
			get
			{
				return canSavePreset;
			}
			private set
			{
				if (canSavePreset != value)
				{
					canSavePreset = value;
					OnPropertyChanged("CanSavePreset");
					RaiseFilterOptionsChanged();
				}
			}
		}

		public bool IsWholePathPreset
		{
			get
			{
				return isWholePathPreset;
			}
			private set
			{
				if (isWholePathPreset != value)
				{
					isWholePathPreset = value;
					OnPropertyChanged("IsWholePathPreset");
				}
			}
		}

		public bool IsEqualiserPreset
		{
			get
			{
				return isEqualiserPreset;
			}
			private set
			{
				if (isEqualiserPreset != value)
				{
					isEqualiserPreset = value;
					OnPropertyChanged("IsEqualiserPreset");
				}
			}
		}

		public bool IsPathPresetSectionSelected
		{
			get
			{
				return isPathPresetSectionSelected;
			}
			private set
			{
				if (isPathPresetSectionSelected != value)
				{
					isPathPresetSectionSelected = value;
					OnPropertyChanged("IsPathPresetSectionSelected");
				}
			}
		}

		public bool CanConvertDynamics1To2
		{
			get
			{
				return canConvertDynamics1To2;
			}
			private set
			{
				if (canConvertDynamics1To2 != value)
				{
					canConvertDynamics1To2 = value;
					OnPropertyChanged("CanConvertDynamics1To2");
				}
			}
		}

		public bool CanConvertDynamics2To1
		{
			get
			{
				return canConvertDynamics2To1;
			}
			private set
			{
				if (canConvertDynamics2To1 != value)
				{
					canConvertDynamics2To1 = value;
					OnPropertyChanged("CanConvertDynamics2To1");
				}
			}
		}

		public bool DynamicsConversionRequested
		{
			get
			{
				return dynamicsConversionRequested;
			}
			private set
			{
				if (dynamicsConversionRequested != value)
				{
					dynamicsConversionRequested = value;
					OnPropertyChanged("DynamicsConversionRequested");
					RaiseFilterOptionsChanged();
				}
			}
		}

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("PathPresetsFilterViewModel");

		/// <summary>
		/// The builder subscription is skipped when argBuilder is null. Changes to the builder
		/// later refresh the recall and enabled states of the rows.
		/// </summary>
		internal PathPresetsFilterViewModel(PathPresetsArgBuilder argBuilder)
			: base()
		{
			this.argBuilder = argBuilder;

			if (this.argBuilder != null)
			{
				this.argBuilder.BuilderParametersChanged += new EventHandler(OnBuilderParametersChanged);
			}

			foreach (PresetUISection val in Enum.GetValues(typeof(PresetUISection)))
			{
				availableSections.Add(val);
			}
		}

		/// <summary>
		/// The table stays null until the control's first DisplayChanged carries
		/// PresetPathFiltersValueEventArgs.
		/// </summary>
		public override void Load()
		{
			trace.TraceEvent(TraceEventType.Information, 0, "Loading.");
			base.Load();

			filtersControl = new AutoEventAssignerControl("PathPresetsStoreRecallFiliters", AssignerRegularity.CommonDynamics, 0, 0);
			filtersControl.DisplayChanged += new EventHandler<ValueEventArgs>(OnFiltersDisplayChanged);
			Assigner.TheAssigner.AssignByName(filtersControl, "PathPresetFilters", AssignerRegularity.CommonDynamics, 0, 0, AssignerFunctionLocation.Global);
		}

		/// <summary>
		/// Replaces the allowed list. Example: passing only PortDynamics1 leaves
		/// IsPathPresetSectionSelected false and portDynamics1Allowed true. That row stays enabled
		/// only if the builder also accepts it. With no table yet, only the flags change, and rows
		/// built later read the new list.
		/// </summary>
		public void RestrictAvailableSections(List<PresetUISection> sectionsToAllow)
		{
			if (trace.Switch.ShouldTrace(TraceEventType.Information))
			{
				trace.TraceEvent(TraceEventType.Information, 0, "Restricting available sections to :");

				foreach (PresetUISection val in sectionsToAllow)
				{
					trace.TraceEvent(TraceEventType.Information, 0, "\t" + val.FullDisplayName() + ".");
				}
			}
			availableSections.Clear();
			availableSections.AddRange(sectionsToAllow);
			IsPathPresetSectionSelected = availableSections.Contains(PresetUISection.All);
			portDynamics1Allowed = availableSections.Contains(PresetUISection.PortDynamics1);
			portDynamics2Allowed = availableSections.Contains(PresetUISection.PortDynamics2);
			UpdateCellAvailability();
		}

		/// <summary>
		/// A selection made before the table exists is not stored. Metadata of any other type
		/// clears the selection, which makes every recall cell unrecallable and turns loading off.
		/// </summary>
		public void UpdateUiFromSelectedFileMetadata(FileMetadata metadata)
		{
			if (filterDataTable == null)
			{
				return;
			}

			if (metadata is PathPresetFileMetadata)
			{
				selectedFileMetadata = metadata as PathPresetFileMetadata;
				IsWholePathPreset = selectedFileMetadata.SavedPresetUISectionList.Contains(PresetUISection.WholePath);
				IsEqualiserPreset = selectedFileMetadata.SavedPresetUISectionList.Contains(PresetUISection.Equaliser);
			}
			else
			{
				selectedFileMetadata = null;
				IsWholePathPreset = false;
				IsEqualiserPreset = false;
			}
			UpdateRecallCells();
		}

		/// <summary>
		/// Works on copies, so the held dictionaries are left unchanged and the new state reaches
		/// them only through the assigner. Every entry becomes false when all are true; otherwise
		/// every entry becomes true. Example: {A:true, B:false} gives true for both, and {A:true,
		/// B:true} gives false for both. An empty dictionary gives false, and nothing is sent.
		/// </summary>
		public void ToggleAllStoreRecallState(FilterType filterType)
		{
			Dictionary<PresetUISection, bool> targetFilters = (filterType != FilterType.Store) ? new Dictionary<PresetUISection, bool>(recallFilters) : new Dictionary<PresetUISection, bool>(storeFilters);
			Dictionary<PresetUISection, bool> otherFilters = (filterType == FilterType.Recall) ? new Dictionary<PresetUISection, bool>(storeFilters) : new Dictionary<PresetUISection, bool>(recallFilters);
			bool newValue = false;

			if (!targetFilters.All((KeyValuePair<PresetUISection, bool> n) => n.Value))
			{
				if (targetFilters.All((KeyValuePair<PresetUISection, bool> n) => !n.Value))
				{
					newValue = true;
				}
				else if (targetFilters.Any((KeyValuePair<PresetUISection, bool> n) => n.Value))
				{
					newValue = true;
				}
			}
			foreach (PresetUISection key in targetFilters.Keys.ToList())
			{
				targetFilters[key] = newValue;
			}

			if (targetFilters.Count > 0)
			{
				// The argument order is store first, then recall, so the copies are swapped for a
				// recall toggle.
				filtersControl.Send((filterType != FilterType.Store) ? new PresetPathFiltersValueEventArgs(otherFilters, targetFilters) : new PresetPathFiltersValueEventArgs(targetFilters, otherFilters));
			}
		}

		/// <summary>
		/// A request holds only while some conversion direction is offered; otherwise it is forced
		/// off. Command states are recomputed because AnyRecallSelected depends on the request.
		/// </summary>
		public void RequestDynamicsConversion(bool convert)
		{
			if (CanConvertDynamics1To2 || CanConvertDynamics2To1)
			{
				DynamicsConversionRequested = convert;
			}
			else
			{
				DynamicsConversionRequested = false;
			}
			UpdateCommandStates();
		}

		/// <summary>
		/// Runs on the UI thread from OnFiltersDisplayChanged. It unhooks the old cells so they can
		/// no longer trigger sends, then builds a header row and one row per section.
		/// </summary>
		private void RebuildFilterTable()
		{
			trace.TraceEvent(TraceEventType.Information, 0, "Creating new data table.");
			lock (syncRoot)
			{
				if (filterDataTable != null)
				{
					foreach (DataRow myRow in filterDataTable.Rows)
					{
						PresetFilterBoolCell presetFilterBoolCell;

						PresetFilterBoolCell presetFilterBoolCell2;

						// Only rows holding two bool cells were subscribed; the header row's
						// string cells fail these casts.
						if ((presetFilterBoolCell = (myRow[StoreColumn] as PresetFilterBoolCell)) != null)
						{
							if ((presetFilterBoolCell2 = (myRow[RecallColumn] as PresetFilterBoolCell)) != null)
							{
								presetFilterBoolCell.PropertyChanged -= new PropertyChangedEventHandler(OnCellPropertyChanged);
								presetFilterBoolCell2.PropertyChanged -= new PropertyChangedEventHandler(OnCellPropertyChanged);
							}
						}
					}
					filterDataTable.Clear();
				}
				ObservableDataTable observableDataTable = new ObservableDataTable();
				observableDataTable.Columns.Add(SectionColumn, typeof(PresetFilterTableCell));
				observableDataTable.Columns.Add(StoreColumn, typeof(PresetFilterTableCell));
				observableDataTable.Columns.Add(RecallColumn, typeof(PresetFilterTableCell));
				DataRow dataRow = observableDataTable.NewRow();
				dataRow[SectionColumn] = new PresetFilterStringCell(SectionColumn, 0, false, true);
				dataRow[StoreColumn] = new PresetFilterStringCell(StoreColumn, 1, false, true);
				dataRow[RecallColumn] = new PresetFilterStringCell(RecallColumn, 2, false, true);
				observableDataTable.Rows.Add(dataRow);

				foreach (PresetUISection key in storeFilters.Keys)
				{
					if (recallFilters.ContainsKey(key))
					{
						AddSectionRow(observableDataTable, key);
					}
				}
				// Accepting the changes leaves the new table with no pending row changes before it
				// is published through the property.
				observableDataTable.AcceptChanges();
				PathPresetsFilterDataTable = observableDataTable;
			}
			trace.TraceEvent(TraceEventType.Information, 0, "Data table created.");
			// Command states are recomputed because the load and save flags read the rows that
			// were just built.
			UpdateCommandStates();
		}

		/// <summary>
		/// A row is enabled when All is allowed or an allowed section has the same display name,
		/// and the builder accepts the section for its regularity.
		/// </summary>
		private void AddSectionRow(DataTable dataTable, PresetUISection label)
		{
			lock (syncRoot)
			{
				DataRow dataRow = dataTable.NewRow();
				dataRow[SectionColumn] = new PresetFilterStringCell(label.FullDisplayName(), 0, false, false);
				bool isEnabled = availableSections.Contains(PresetUISection.All) || availableSections.Any((PresetUISection section) => section.FullDisplayName().Equals(label.FullDisplayName()));

				if (isEnabled && !argBuilder.IsPresetFilterAndRegularityCompatible(label))
				{
					isEnabled = false;
				}
				PresetFilterBoolCell presetFilterBoolCell = new PresetFilterBoolCell(storeFilters[label] ? FilterState.True : FilterState.False, 1, isEnabled, false, label, FilterType.Store);
				presetFilterBoolCell.PropertyChanged += new PropertyChangedEventHandler(OnCellPropertyChanged);
				dataRow[StoreColumn] = presetFilterBoolCell;
				PresetFilterBoolCell presetFilterBoolCell2 = new PresetFilterBoolCell(recallFilters[label] ? FilterState.True : FilterState.False, 2, isEnabled, false, label, FilterType.Recall);
				// CanRecall and the imposed value are set before the handler is attached, so this
				// first write cannot trigger a send.
				presetFilterBoolCell2.CanRecall = CanRecallSection(presetFilterBoolCell2.PresetUiSection);
				UpdateRecallCellValue(presetFilterBoolCell2);
				presetFilterBoolCell2.PropertyChanged += new PropertyChangedEventHandler(OnCellPropertyChanged);
				dataRow[RecallColumn] = presetFilterBoolCell2;
				dataTable.Rows.Add(dataRow);
			}
		}

		/// <summary>
		/// Re-derives CanRecall and the imposed value of each recall cell against the current file.
		/// Rows whose recall cell is not a bool cell are passed over by the cast.
		/// </summary>
		private void UpdateRecallCells()
		{
			if (PathPresetsFilterDataTable == null)
			{
				trace.TraceEvent(TraceEventType.Information, 0, "Preset filter data table hasn't been created yet");
				return;
			}

			if (trace.Switch.ShouldTrace(TraceEventType.Information))
			{
				trace.TraceEvent(TraceEventType.Information, 0, "Updating UI with selected file sections :");
				if (selectedFileMetadata != null)
				{
					foreach (PresetUISection i in selectedFileMetadata.SavedPresetUISectionList)
					{
						trace.TraceEvent(TraceEventType.Information, 0, "\t" + i.FullDisplayName() + ".");
					}
				}
				else
				{
					trace.TraceEvent(TraceEventType.Information, 0, "\tFile metadata contains no sections.");
				}
			}
			lock (syncRoot)
			{
				foreach (DataRow item in filterDataTable.Rows)
				{
					PresetFilterBoolCell presetFilterBoolCell = item[RecallColumn] as PresetFilterBoolCell;

					if (presetFilterBoolCell != null)
					{
						presetFilterBoolCell.CanRecall = CanRecallSection(presetFilterBoolCell.PresetUiSection);
						UpdateRecallCellValue(presetFilterBoolCell);
					}
				}
				filterDataTable.AcceptChanges();
			}
			UpdateCommandStates();
		}

		/// <summary>
		/// Applies the same enable rule as AddSectionRow. It matches allowed sections against the
		/// section cell's text, which is the display name written there.
		/// </summary>
		private void UpdateCellAvailability()
		{
			if (PathPresetsFilterDataTable == null)
			{
				trace.TraceEvent(TraceEventType.Information, 0, "Preset filter data table hasn't been created yet");
				return;
			}

			lock (syncRoot)
			{
				foreach (DataRow dataRow in filterDataTable.Rows)
				{
					PresetFilterStringCell presetFilterStringCell = dataRow[SectionColumn] as PresetFilterStringCell;
					if (presetFilterStringCell != null && !presetFilterStringCell.IsColumnHeader)
					{
						PresetFilterBoolCell presetFilterBoolCell = dataRow[StoreColumn] as PresetFilterBoolCell;
						if (presetFilterBoolCell != null)
						{
							PresetFilterBoolCell presetFilterBoolCell2 = dataRow[RecallColumn] as PresetFilterBoolCell;
							if (presetFilterBoolCell2 != null)
							{
								bool isEnabled = (availableSections.Contains(PresetUISection.All) || availableSections.Any((PresetUISection section) => section.FullDisplayName().Equals(presetFilterStringCell.CellValue))) && argBuilder.IsPresetFilterAndRegularityCompatible(presetFilterBoolCell.PresetUiSection);
								presetFilterBoolCell.Enabled = isEnabled;
								presetFilterBoolCell2.Enabled = isEnabled;
							}
						}
					}
				}
				filterDataTable.AcceptChanges();
				// Raised even though the reference is unchanged, so bindings re-read the table
				// after the Enabled changes.
				OnPropertyChanged("PathPresetsFilterDataTable");
			}
			UpdateCommandStates();
		}

		/// <summary>
		/// Saving depends only on the store cells. Loading and conversion need selected file
		/// metadata; without it they are turned off and any request is cleared.
		/// </summary>
		private void UpdateCommandStates()
		{
			bool canSave = AnyStoreSelected();

			if (availableSections != null && selectedFileMetadata != null)
			{
				bool canLoad = false;
				bool convert1To2 = false;
				bool convert2To1 = false;
				bool savedHasPortDynamics1 = Options.Options.IsBroadcastFamily && selectedFileMetadata.SavedPresetUISectionList.Contains(PresetUISection.PortDynamics1);
				bool savedHasPortDynamics2 = Options.Options.IsBroadcastFamily && selectedFileMetadata.SavedPresetUISectionList.Contains(PresetUISection.PortDynamics2);

				// With All allowed, conversion is offered on broadcast-family systems when the
				// file saved exactly one of the two port dynamics sections. A file saved as
				// WholePath or All can be loaded as it is; otherwise loading needs a selected
				// recall.
				if (availableSections.Contains(PresetUISection.All))
				{
					if (Options.Options.IsBroadcastFamily)
					{
						if (savedHasPortDynamics1 && !savedHasPortDynamics2)
						{
							convert1To2 = true;
						}
						else if (!savedHasPortDynamics1 && savedHasPortDynamics2)
						{
							convert2To1 = true;
						}
					}
					if (selectedFileMetadata.SavedPresetUISectionList.Contains(PresetUISection.WholePath) || selectedFileMetadata.SavedPresetUISectionList.Contains(PresetUISection.All))
					{
						canLoad = true;
					}
					else
					{
						canLoad = AnyRecallSelected(convert1To2, convert2To1);
					}
				}
				else
				{
					// With a restricted list, conversion targets the allowed slot from the other
					// saved slot. Example: PortDynamics1 allowed and PortDynamics2 saved gives
					// convert2To1. Only the first matching case applies, and a whole-path file
					// cannot be loaded here.
					if (Options.Options.IsBroadcastFamily)
					{
						if (portDynamics1Allowed && savedHasPortDynamics2)
						{
							convert2To1 = true;
						}
						else if (portDynamics2Allowed && savedHasPortDynamics1)
						{
							convert1To2 = true;
						}
					}

					if (!selectedFileMetadata.SavedPresetUISectionList.Contains(PresetUISection.WholePath))
					{
						canLoad = AnyRecallSelected(convert1To2, convert2To1);
					}
				}
				CanLoadPreset = canLoad;
				CanSavePreset = canSave;
				CanConvertDynamics1To2 = convert1To2;
				CanConvertDynamics2To1 = convert2To1;

				// Clears a pending request once neither direction is offered any more.
				if (DynamicsConversionRequested && !CanConvertDynamics1To2 && !CanConvertDynamics2To1)
				{
					DynamicsConversionRequested = false;
				}
				return;
			}
			CanLoadPreset = false;
			CanSavePreset = canSave;
			CanConvertDynamics1To2 = false;
			CanConvertDynamics2To1 = false;
			DynamicsConversionRequested = false;
		}

		/// <summary>
		/// Stops at the first row that is recallable and either enabled with its recall set (in
		/// recallFilters or imposed) or the source slot of a requested conversion. Example: the
		/// file saved only PortDynamics1, the PortDynamics2 recall filter is true and conversion is
		/// requested. The PortDynamics1 row then counts, even though its own recall filter is
		/// false.
		/// </summary>
		private bool AnyRecallSelected(bool convert1To2, bool convert2To1)
		{
			bool result = false;

			lock (syncRoot)
			{
				foreach (DataRow myRow in filterDataTable.Rows)
				{
					PresetFilterBoolCell presetFilterBoolCell = myRow[RecallColumn] as PresetFilterBoolCell;
					if (presetFilterBoolCell != null && presetFilterBoolCell.CanRecall)
					{
						// The user's choice is read from recallFilters, the last server state,
						// while ImposeTrue is read from the cell.
						if ((recallFilters[presetFilterBoolCell.PresetUiSection] || presetFilterBoolCell.CellValue == FilterState.ImposeTrue) && presetFilterBoolCell.Enabled)
						{
							result = true;
						}
						else if ((presetFilterBoolCell.PresetUiSection == PresetUISection.PortDynamics1 && convert1To2 && DynamicsConversionRequested && recallFilters[PresetUISection.PortDynamics2]) || (presetFilterBoolCell.PresetUiSection == PresetUISection.PortDynamics2 && convert2To1 && DynamicsConversionRequested && recallFilters[PresetUISection.PortDynamics1]))
						{
							result = true;
						}
					}
					if (result)
					{
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// True at the first enabled store cell whose section is true in storeFilters.
		/// </summary>
		private bool AnyStoreSelected()
		{
			bool result = false;
			lock (syncRoot)
			{
				foreach (DataRow dataRow in filterDataTable.Rows)
				{
					PresetFilterBoolCell presetFilterBoolCell = dataRow[StoreColumn] as PresetFilterBoolCell;
					if (presetFilterBoolCell != null && storeFilters[presetFilterBoolCell.PresetUiSection] && presetFilterBoolCell.Enabled)
					{
						result = true;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// A section is recallable when the file saved it, saved the whole path, or saved Equaliser
		/// and the section is the high or low pass filter. The builder must also accept both the
		/// file's regularity and the current one. Null metadata or builder gives false.
		/// </summary>
		private bool CanRecallSection(PresetUISection label)
		{
			bool result = false;

			if (selectedFileMetadata != null && argBuilder != null)
			{
				if (selectedFileMetadata.SavedPresetUISectionList.Contains(PresetUISection.WholePath) || selectedFileMetadata.SavedPresetUISectionList.Contains(label) || (label == PresetUISection.HighPassFilter && selectedFileMetadata.SavedPresetUISectionList.Contains(PresetUISection.Equaliser)) || (label == PresetUISection.LowPassFilter && selectedFileMetadata.SavedPresetUISectionList.Contains(PresetUISection.Equaliser)))
				{
					result = (argBuilder.IsPresetDataCompatible(label, selectedFileMetadata.SavedPresetPathRegularity) && argBuilder.IsPresetFilterAndRegularityCompatible(label));
				}
			}
			return result;
		}

		/// <summary>
		/// A True value is kept as the user's choice. Otherwise the cell becomes ImposeTrue when
		/// the file's whole path or equaliser implies it, else False. A section the file saved by
		/// name therefore starts False and must be ticked. A cell that cannot be recalled loses
		/// ImposeTrue but keeps True.
		/// </summary>
		private void UpdateRecallCellValue(PresetFilterBoolCell presetFilterBoolCell)
		{
			updatingRecallCell = true;

			if (presetFilterBoolCell.CanRecall && selectedFileMetadata != null)
			{
				if (presetFilterBoolCell.CellValue != FilterState.True)
				{
					presetFilterBoolCell.CellValue = ((selectedFileMetadata.SavedPresetUISectionList.Contains(PresetUISection.WholePath) || (presetFilterBoolCell.PresetUiSection == PresetUISection.HighPassFilter && selectedFileMetadata.SavedPresetUISectionList.Contains(PresetUISection.Equaliser)) || (presetFilterBoolCell.PresetUiSection == PresetUISection.LowPassFilter && selectedFileMetadata.SavedPresetUISectionList.Contains(PresetUISection.Equaliser))) ? FilterState.ImposeTrue : FilterState.False);
				}
			}
			else if (presetFilterBoolCell.CellValue == FilterState.ImposeTrue)
			{
				presetFilterBoolCell.CellValue = FilterState.False;
			}
			updatingRecallCell = false;
		}

		/// <summary>
		/// Reads every section row into two dictionaries, where only True counts as selected. Any
		/// non-header row without two bool cells aborts the send after an error trace. An empty
		/// table sends nothing.
		/// </summary>
		private void SendFilters()
		{
			Dictionary<PresetUISection, bool> storeValues = new Dictionary<PresetUISection, bool>();
			Dictionary<PresetUISection, bool> recallValues = new Dictionary<PresetUISection, bool>();
			lock (syncRoot)
			{
				foreach (DataRow myRow in filterDataTable.Rows)
				{
					PresetFilterStringCell presetFilterStringCell = myRow[SectionColumn] as PresetFilterStringCell;

					if (presetFilterStringCell != null && presetFilterStringCell.IsColumnHeader)
					{
						continue;
					}
					PresetFilterBoolCell presetFilterBoolCell = myRow[StoreColumn] as PresetFilterBoolCell;

					if (presetFilterBoolCell != null)
					{
						PresetFilterBoolCell presetFilterBoolCell2 = myRow[RecallColumn] as PresetFilterBoolCell;

						if (presetFilterBoolCell2 != null)
						{
							// Add would throw on a repeated section. Rows come from distinct
							// dictionary keys, so each section appears once.
							storeValues.Add(presetFilterBoolCell.PresetUiSection, presetFilterBoolCell.CellValue == FilterState.True);
							recallValues.Add(presetFilterBoolCell2.PresetUiSection, presetFilterBoolCell2.CellValue == FilterState.True);
							continue;
						}
					}
					trace.TraceEvent(TraceEventType.Error, 0, "Path Preset Store/Recall filter table is invalid.");
					return;
				}
			}
			if (storeValues.Count > 0 && recallValues.Count > 0)
			{
				filtersControl.Send(new PresetPathFiltersValueEventArgs(storeValues, recallValues));
			}
		}

		private void RaiseFilterOptionsChanged()
		{
			FilterOptionsChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Takes the received dictionaries as the new state and queues the rebuild through
		/// UpdateUI. Any other argument type is only traced as an error.
		/// </summary>
		private void OnFiltersDisplayChanged(object sender, ValueEventArgs e)
		{
			PresetPathFiltersValueEventArgs presetPathFiltersValueEventArgs = e as PresetPathFiltersValueEventArgs;

			if (presetPathFiltersValueEventArgs != null)
			{
				recallFilters = presetPathFiltersValueEventArgs.PresetPathRecallFilters;
				storeFilters = presetPathFiltersValueEventArgs.PresetPathStoreFilters;
				base.UpdateUI(new Action(RebuildFilterTable), false);
				return;
			}
			trace.TraceEvent(TraceEventType.Error, 0, "Path Preset Store/Recall filter arguments are invalid.");
		}

		/// <summary>
		/// Ignores writes made by UpdateRecallCellValue and any property other than CellValue.
		/// </summary>
		private void OnCellPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (updatingRecallCell)
			{
				return;
			}
			if (e.PropertyName.Equals("CellValue"))
			{
				PresetFilterBoolCell presetFilterBoolCell = sender as PresetFilterBoolCell;
				if (presetFilterBoolCell != null)
				{
					// The constraint is reapplied before sending. Example: unticking a recall cell
					// of a whole-path file sets False, which turns back into ImposeTrue here, and
					// the cell is sent as false.
					if (presetFilterBoolCell.CellFilterType == FilterType.Recall)
					{
						UpdateRecallCellValue(presetFilterBoolCell);
					}
					trace.TraceEvent(TraceEventType.Information, 0, "Sending update of " + presetFilterBoolCell.PresetUiSection.FullDisplayName() + " to server");
					SendFilters();
				}
			}
		}

		/// <summary>
		/// Recall cells are refreshed before availability; each step ends by recomputing the
		/// command states.
		/// </summary>
		private void OnBuilderParametersChanged(object sender, EventArgs e)
		{
			if (filterDataTable != null)
			{
				UpdateRecallCells();
				UpdateCellAvailability();
			}
		}
	}
}

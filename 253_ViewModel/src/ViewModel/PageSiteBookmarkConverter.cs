/*
 * Keeps edit flags for a grid of console rows, channel sub-rows and section columns, held
 * separately for the Store and Recall filter types, and answers queries about which of them are
 * marked. Single toggles come through QuoteTreeNode and QuoteResource. When called with manualSet,
 * they also record the item in hand-set lists, which the toggle-all passes CloseRegistry and
 * CheckWindow skip, so hand-picked choices survive a select-all. Each toggle-all pass reads the
 * current filter values from the provider, toggles every item that is not hand-set, asks the
 * provider to refresh commands, then inverts a per-type flag. AttachSolution prunes hand-set
 * channels that no longer exist, and PublishConnection clears every flag but keeps the keys.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.CueAutomation;

namespace ViewModel
{
	internal class PageSiteBookmarkConverter
	{
		#region Constants

		/// <summary>
		/// Same value as the channel argument -1 that the methods below use literally to mean a
		/// whole console row rather than one of its channels.
		/// </summary>
		public const int parentUri = -1;
		#endregion

		#region Fields

		/// <summary>
		/// Source of the filter values, tracing and the command refresh; every toggle-all pass
		/// depends on it.
		/// </summary>
		private readonly ContextProviderBookmarkConverter provider;

		// Selection states
		private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool> selectAllColumns = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool>
																					{
																						{ AutomationStoreRecallFilterViewModelBase.FilterType.Store, false },
																						{ AutomationStoreRecallFilterViewModelBase.FilterType.Recall, false },
																					};

		/// <summary>
		/// Per-type flag read by a hand-set row toggle: when true, that toggle first runs
		/// CheckWindow; CheckWindow inverts it after each completed pass.
		/// </summary>
		private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool> selectAllRows = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool>
																					   {
																						   { AutomationStoreRecallFilterViewModelBase.FilterType.Store, false },
																						   { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, false },
																					   };

		/// <summary>
		/// Whole-console row flags per filter type; keys are added lazily the first time a console
		/// is toggled.
		/// </summary>
		private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, bool>> consoleRowEdits = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, bool>>
																					   {
																						   { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, bool>() },
																						   { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, bool>() },
																					   };

		/// <summary>
		/// Per-channel row flags, console then channel. Inner dictionaries are created on first
		/// toggle and never removed, so a key's presence only means it was touched once.
		/// </summary>
		private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, Dictionary<int, bool>>> expandedRowEdits = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, Dictionary<int, bool>>>
																	   {
																		   { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, Dictionary<int, bool>>() },
																		   { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, Dictionary<int, bool>>() },
																	   };

		/// <summary>
		/// Column flags per section, added lazily by QuoteTreeNode.
		/// </summary>
		private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AutoSection, bool>> columnEdits = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AutoSection, bool>>
																					   {
																						   { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AutoSection, bool>() },
																						   { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AutoSection, bool>() },
																					   };

		/// <summary>
		/// Sections toggled on by hand; CloseRegistry leaves these untouched.
		/// </summary>
		private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, List<AutoSection>> setColumnEdits = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, List<AutoSection>>
																   {
																	   { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new List<AutoSection>() },
																	   { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new List<AutoSection>() },
																   };

		/// <summary>
		/// Hand-set channels per console, where -1 records the whole console row; CheckWindow skips
		/// these, and AttachSolution prunes them.
		/// </summary>
		private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, List<int>>> setRowEdits = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, List<int>>>
																	  {
																		  { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, List<int>>() },
																		  { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, List<int>>() },
																	  };

		/// <summary>
		/// Scratch list for one CloseRegistry pass, so a section listed under several consoles is
		/// toggled once.
		/// </summary>
		private readonly List<AutoSection> toggledColumns = new List<AutoSection>();

		/// <summary>
		/// Scratch list shared by AttachSolution and ToggleConsoleRows; each clears it before use,
		/// so neither may rely on its earlier contents.
		/// </summary>
		private readonly List<int> channelNumbers = new List<int>();

		#endregion

		#region Constructors and Destructor

		public PageSiteBookmarkConverter(ContextProviderBookmarkConverter provider)
		{
			this.provider = provider;
		}

		#endregion

		#region Public Methods and Operators

		/// <summary>
		/// True if any console row, column or channel row of this filter type is marked; failures
		/// are traced and rethrown.
		/// </summary>
		public bool AllocateEditor(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
		{
			try
			{
				return this.consoleRowEdits[filterType].Values.Contains(true)
					   || this.columnEdits[filterType].Values.Contains(true)
					   || this.expandedRowEdits[filterType].Values.Any(x => x.Values.Contains(true));
			}
			catch (Exception ex)
			{
				this.provider.Trace.TraceEvent(TraceEventType.Error, 0, "AnyEdits failed because {0}", ex);
				throw;
			}
		}
		
		/// <summary>
		/// Same as AllocateEditor but ignores channel rows.
		/// </summary>
		public bool LoadAssistant(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
		{
			try
			{
				return this.consoleRowEdits[filterType].Values.Contains(true) || this.columnEdits[filterType].Values.Contains(true);
			}
			catch (Exception ex)
			{
				this.provider.Trace.TraceEvent(TraceEventType.Error, 0, "AnyColumnOrRowEdits failed because {0}", ex);
				throw;
			}
		}

		/// <summary>
		/// The null check always passes, since the field is initialised and readonly; the result
		/// only reflects channel-row flags.
		/// </summary>
		public bool SelectProject(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
		{
			try
			{
				return this.expandedRowEdits != null && this.expandedRowEdits[filterType].Values.Any(x => x.Values.Contains(true));
			}
			catch (Exception ex)
			{
				this.provider.Trace.TraceEvent(TraceEventType.Error, 0, "AnyExpandedRowEdits failed because {0}", ex);
				throw;
			}
		}

		/// <summary>
		/// Toggles a section's column flag and returns the new value. Example: a fresh section
		/// starts false, so the first plain call returns true and the next returns false.
		/// </summary>
		public bool QuoteTreeNode(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AutoSection section, bool manualSet = false)
		{
			Dictionary<AutoSection, bool> dictionary = this.columnEdits[filterType];
			if (!dictionary.ContainsKey(section))
			{
				dictionary.Add(section, false);
			}

			bool setEdits;
			// A hand toggle while select-all is armed first toggles every other column, then
			// forces this one on rather than flipping it. CloseRegistry's inner calls pass
			// manualSet false, so this branch cannot recurse.
			if (manualSet && this.selectAllColumns[filterType])
			{
				this.CloseRegistry(filterType);

				//Since all cells will be edited, store them in setEdits as to ensure
				//that we remember these rows and can edit them later independently.
				setEdits = true;
			}
			else
			{
				setEdits = !dictionary[section];
			}

			// Only hand toggles update the hand-set list; toggle-all passes leave it alone, so
			// their changes can be undone by the next pass.
			if (manualSet)
			{
				if (setEdits)
				{
					if (!this.setColumnEdits[filterType].Contains(section))
					{
						this.setColumnEdits[filterType].Add(section);
					}
				}
				else
				{
					if (this.setColumnEdits[filterType].Contains(section))
					{
						this.setColumnEdits[filterType].Remove(section);
					}
				}
			}

			dictionary[section] = setEdits;
			return setEdits;
		}

		/// <summary>
		/// Toggles one channel row and returns the new value; channel -1 is routed to the
		/// whole-console row instead.
		/// </summary>
		public bool QuoteResource(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity console, int channel, bool manualSet = false)
		{
			if (channel == -1)
			{
				return this.ToggleConsoleRowEdit(filterType, console, manualSet);
			}

			if (!this.expandedRowEdits[filterType].ContainsKey(console))
			{
				this.expandedRowEdits[filterType].Add(console, new Dictionary<int, bool>());
			}

			if (!this.expandedRowEdits[filterType][console].ContainsKey(channel))
			{
				this.expandedRowEdits[filterType][console].Add(channel, false);
			}

			bool setEdits;
			// Mirrors the column logic: an armed select-all runs the row pass first, then forces
			// this channel on.
			if (manualSet && this.selectAllRows[filterType])
			{
				this.CheckWindow(filterType);
				//Since all cells will be edited, store them in setEdits as to ensure
				//that we remember these rows and can edit them later independently.
				setEdits = true;
			}
			else
			{
				setEdits = !this.expandedRowEdits[filterType][console][channel];
			}

			if (manualSet)
			{
				Dictionary<AssignerRegularity, List<int>> dictionary = this.setRowEdits[filterType];
				if (setEdits)
				{
					if (!dictionary.ContainsKey(console))
					{
						dictionary.Add(console, new List<int>());
					}
					if (!dictionary[console].Contains(channel))
					{
						dictionary[console].Add(channel);
					}
				}
				else
				{
					if (dictionary.ContainsKey(console) && dictionary[console].Contains(channel))
					{
						dictionary[console].Remove(channel);
					}
				}
			}

			// The assignment's value is returned, so callers see the stored state.
			return this.expandedRowEdits[filterType][console][channel] = setEdits;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Whole-console counterpart of QuoteResource, storing the hand-set mark as channel -1 in
		/// setRowEdits.
		/// </summary>
		private bool ToggleConsoleRowEdit(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity console, bool manualSet)
		{
			Dictionary<AssignerRegularity, bool> dictionary = this.consoleRowEdits[filterType];
			if (!dictionary.ContainsKey(console))
			{
				dictionary.Add(console, false);
			}

			bool setEdits;
			if (manualSet && this.selectAllRows[filterType])
			{
				this.CheckWindow(filterType);
				//Since all cells will be edited, store them in setEdits as to ensure
				//that we remember these rows and can edit them later independently.
				setEdits = true;
			}
			else
			{
				setEdits = !dictionary[console];
			}

			if (manualSet)
			{
				Dictionary<AssignerRegularity, List<int>> dictionary1 = this.setRowEdits[filterType];
				if (setEdits)
				{
					if (!dictionary1.ContainsKey(console))
					{
						dictionary1.Add(console, new List<int>());
					}
					if (!dictionary1[console].Contains(-1))
					{
						dictionary1[console].Add(-1);
					}
				}
				else
				{
					if (dictionary1.ContainsKey(console) && dictionary1[console].Contains(-1))
					{
						dictionary1[console].Remove(-1);
					}
				}
			}

			return dictionary[console] = setEdits;
		}

		/// <summary>
		/// Toggle-all pass over columns. When the provider returns null, nothing happens and the
		/// select-all flag is not inverted.
		/// </summary>
		public void CloseRegistry(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
		{
			try
			{
				this.toggledColumns.Clear();

				SceneFilterValueEventArgs osceRecall = this.provider.AddXmlFileAndReplaceBuilder();
				if (osceRecall == null)
				{
					return;
				}
				foreach (var component in osceRecall.Store)
				{
					foreach (var parent in component.Value)
					{
						// A section skipped here because it is hand-set keeps its state, so after
						// a select-all it can stay off while others turn on.
						if (!this.toggledColumns.Contains(parent.Key) && !this.setColumnEdits[filterType].Contains(parent.Key))
						{
							this.toggledColumns.Add(parent.Key);
							this.QuoteTreeNode(filterType, parent.Key);
						}

					}
				}

				// Forces CanExecute to get called, and thus, sets the button bar options properly.
				this.provider.CopyCommandAndReplaceBuilder(filterType);

				// After the parameters like SelectAll are set, flip the switch to not select all.
				// This is so the next time the button is pressed it will deselect all.
				this.selectAllColumns[filterType] = !this.selectAllColumns[filterType];
			}
			catch (Exception ex)
			{
				// Unlike the query methods, this swallows the error after tracing; a failure
				// midway leaves some columns toggled and the flag uninverted.
				this.provider.Trace.TraceEvent(TraceEventType.Error, 0, "ToggleAllColumnEdit failed because {0}", ex);
			}
		}

		/// <summary>
		/// Resets every flag of this filter type to false but keeps the keys, so ClearOptions still
		/// reports consoles that were touched. Hand-set lists and select-all flags are not reset.
		/// </summary>
		public void PublishConnection(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
		{
			if (this.consoleRowEdits[filterType].Values.Contains(true))
			{
				Dictionary<AssignerRegularity, bool> dictionary1 = this.consoleRowEdits[filterType];
				// Keys are copied with ToList so values can be written while looping.
				foreach (var id in dictionary1.Keys.ToList())
					dictionary1[id] = false;
			}

			if (this.columnEdits[filterType].Values.Contains(true))
			{
				Dictionary<AutoSection, bool> dictionary = this.columnEdits[filterType];
				foreach (var a in dictionary.Keys.ToList())
					dictionary[a] = false;
			}

			if (this.expandedRowEdits[filterType].Values.Any(x => x.Values.Contains(true)))
			{
				Dictionary<AssignerRegularity, Dictionary<int, bool>> dictionary2 = this.expandedRowEdits[filterType];
				foreach (var id in dictionary2.Keys.ToList())
					foreach (var channelNumber in dictionary2[id].Keys.ToList())
						dictionary2[id][channelNumber] = false;
			}
		}

		/// <summary>
		/// Toggle-all pass over rows; it returns early on null filter values without inverting
		/// selectAllRows, and traces and swallows errors like CloseRegistry.
		/// </summary>
		public void CheckWindow(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
		{
			try
			{
				SceneFilterValueEventArgs osceRecall = this.provider.AddXmlFileAndReplaceBuilder();
				if (osceRecall == null)
				{
					return;
				}
				foreach (var component in osceRecall.Store)
				{
					this.ToggleConsoleRows(filterType, component.Key, component.Value);
				}

				// Forces CanExecute to get called, and thus, sets the button bar options properly.
				this.provider.CopyCommandAndReplaceBuilder(filterType);

				// After the parameters like SelectAll are set, flip the switch to not select all.
				// This is so the next time the button is pressed it will deselect all.
				this.selectAllRows[filterType] = !this.selectAllRows[filterType];
			}
			catch (Exception ex)
			{
				this.provider.Trace.TraceEvent(TraceEventType.Error, 0, "ToggleAllRowsEdit failed because {0}", ex);
			}
		}


		/// <summary>
		/// Rebuilds the valid channel set for one console, then drops hand-set channels outside it
		/// from both filter types; channel-row flags themselves are left as they are.
		/// </summary>
		public void AttachSolution(AssignerRegularity console)
		{
			try
			{
				SceneFilterValueEventArgs filterValues = this.provider.AddXmlFileAndReplaceBuilder();
				if (filterValues == null)
				{
					return;
				}

				this.channelNumbers.Clear();
				//only look in the store for all channels from the console
				foreach (KeyValuePair<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>> kvp in filterValues.Store.Where(x => x.Key == console))
				{
					foreach (var source in kvp.Value)
					{
						foreach (var channel in source.Value)
						{
							// A display number of -1 excludes the channel, so it counts as stale
							// below. If the console is missing from the store, channelNumbers
							// stays empty and every hand-set channel but -1 is removed.
							if (PathNumMapViewModel.Instance.GetDisplayNumber(kvp.Key, channel.Key) != -1 
								&& !this.channelNumbers.Contains(channel.Key))
							{
								this.channelNumbers.Add(channel.Key);
							}
						}
					}
					// Store keys are unique, so at most one entry matches; the break just ends the
					// loop early.
					break;
				}

				// The hand-set entry -1 for the whole console is kept, although -1 is never
				// added to channelNumbers.
				this.RemoveStaleRowEdits(AutomationStoreRecallFilterViewModelBase.FilterType.Store, console, this.channelNumbers);
				this.RemoveStaleRowEdits(AutomationStoreRecallFilterViewModelBase.FilterType.Recall, console, this.channelNumbers);
			}
			catch (Exception ex)
			{
				this.provider.Trace.TraceEvent(TraceEventType.Error, 0, "UpdateManualSetRowEdits failed because {0}", ex);
			}
		}

		/// <summary>
		/// Does nothing for a console with no hand-set entries; for example, with entries {-1, 3,
		/// 7} and channels {3}, only 7 is removed.
		/// </summary>
		private void RemoveStaleRowEdits(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity console, ICollection<int> channels)
		{
			if (!this.setRowEdits[filterType].ContainsKey(console))
			{
				return;
			}

			// Iterates a ToArray copy because entries are removed from the list during the loop.
			foreach (int entry in this.setRowEdits[filterType][console].ToArray())
			{
				if (entry != -1 && !channels.Contains(entry))
				{
					this.setRowEdits[filterType][console].Remove(entry);
				}
			}
		}

		/// <summary>
		/// Toggles, with manualSet false, the console row and then each channel of the console that
		/// was not hand-set, so hand-picked rows keep their state.
		/// </summary>
		private void ToggleConsoleRows(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity console, Dictionary<AutoSection, Dictionary<int, bool>> sections)
		{
			//Add the entire console if it was clicked:
			if (!this.IsRowEditSet(filterType, console, -1))
			{
				this.QuoteResource(filterType, console, -1);
			}

			this.channelNumbers.Clear();

			// ToArray runs the query once, before the loop adds to channelNumbers, so Distinct
			// keeps a channel found in two sections from being toggled twice.
			foreach (int channelNumber
				in sections.SelectMany(parent => parent.Value.Keys.Where(x => !this.channelNumbers.Contains(x))
																				  .Where(x => !this.IsRowEditSet(filterType, console, x))).Distinct().ToArray())
			{
				this.channelNumbers.Add(channelNumber);
				this.QuoteResource(filterType, console, channelNumber);
			}
		}

		/// <summary>
		/// Channel -1 asks whether the whole console row was hand-set.
		/// </summary>
		private bool IsRowEditSet(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity console, int channel)
		{
			return this.setRowEdits[filterType].ContainsKey(console) && this.setRowEdits[filterType][console].Contains(channel);
		}

		/// <summary>
		/// A cell counts as edited when either its console row or its section column is marked;
		/// channel-row flags are not consulted.
		/// </summary>
		public bool DetachDockingPane(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity console, AutoSection section)
		{
			return this.consoleRowEdits[filterType].TryGetValueOrDefault(console)
				   || this.columnEdits[filterType].TryGetValueOrDefault(section);
		}

		/// <summary>
		/// True once any channel of the console has been toggled, even if all its flags are now
		/// false.
		/// </summary>
		public bool ClearOptions(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity console)
		{
			return this.expandedRowEdits[filterType].ContainsKey(console);
		}

		/// <summary>
		/// The console is checked first, since the inner dictionary exists only after a channel
		/// toggle.
		/// </summary>
		public bool LoadPath(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity console, int channel)
		{
			return this.expandedRowEdits[filterType].ContainsKey(console) && this.expandedRowEdits[filterType][console].TryGetValueOrDefault(channel);
		}

		public bool FreeContext(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AutoSection section)
		{
			return this.columnEdits[filterType].TryGetValueOrDefault(section);
		}

		public bool SearchBookmark(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity console)
		{
			return this.consoleRowEdits[filterType].TryGetValueOrDefault(console);
		}

		#endregion

		/// <summary>
		/// Services the converter needs from its owner: tracing, the current filter values, and a
		/// command refresh after each toggle-all pass.
		/// </summary>
		public interface ContextProviderBookmarkConverter
		{
			#region Public Properties

			SeverityTraceSource Trace { get; }
			#endregion

			#region Public Methods and Operators

			/// <summary>
			/// Its result supplies the Store map, console then section then channel; null makes
			/// every caller here return without changes.
			/// </summary>
			SceneFilterValueEventArgs AddXmlFileAndReplaceBuilder();

			/// <summary>
			/// The toggle-all passes ignore this return value.
			/// </summary>
			bool CopyCommandAndReplaceBuilder(AutomationStoreRecallFilterViewModelBase.FilterType filterType);
			#endregion
		}

	}
}

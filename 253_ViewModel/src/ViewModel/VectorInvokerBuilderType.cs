using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.CueAutomation;

namespace ViewModel
{
	/// <summary>
	/// Manages the States of the header buttons displayed on the Store/Recall filter.
	/// </summary>
	internal class VectorInvokerBuilderType
	{
		/// <summary>
		/// Sentinel channel number that stands for the network header itself. It is stored in the
		/// channel edit queue alongside real channel numbers, so no real channel may use -1.
		/// </summary>
		public const int parentName = -1;
		private readonly PageDesignerBuilderType parent;
		
		/// <summary>
		/// Per active filter type tracking of the current header button states.
		/// </summary>
		private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool> allColumnsEditStates =
			new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool>
			{
				{AutomationStoreRecallFilterViewModelBase.FilterType.Store, false},
				{AutomationStoreRecallFilterViewModelBase.FilterType.Recall, false}
			};

		/// <summary>
		/// Per active filter type tracking of the queued toggle add/remove requests of the column header edit states.
		/// </summary>
		private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool> allRowsEditStates = new Dictionary
			<AutomationStoreRecallFilterViewModelBase.FilterType, bool>
		{
			{AutomationStoreRecallFilterViewModelBase.FilterType.Store, false},
			{AutomationStoreRecallFilterViewModelBase.FilterType.Recall, false}
		};

		/// <summary>
		/// Per active filter type tracking of corresponding Network headers current states.
		/// </summary>
		private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, bool>>
			networkHeaderStates = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, bool>>
			{
				{AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, bool>()},
				{AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, bool>()}
			};


		/// <summary>
		/// Per active filter type tracking of corresponding Channel row headers current states.
		/// </summary>
		private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, Dictionary<int, bool>>> channelHeaderStates =
			new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, Dictionary<int, bool>>>
			{
				{AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, Dictionary<int, bool>>()},
				{AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, Dictionary<int, bool>>()}
			};

		/// <summary>
		/// Per active filter type tracking of corresponding Property option header buttons current states.
		/// </summary>
		private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AutoSection, bool>>
			optionHeaderStates = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AutoSection, bool>>
			{
				{AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AutoSection, bool>()},
				{AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AutoSection, bool>()}
			};

		/// <summary>
		/// Per active filter type tracking of corresponding Property option's states.
		/// </summary>
		private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, List<AutoSection>> queuedOptionEdits =
			new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, List<AutoSection>>
			{
				{AutomationStoreRecallFilterViewModelBase.FilterType.Store, new List<AutoSection>()},
				{AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new List<AutoSection>()}
			};

		/// <summary>
		/// Per active filter type tracking of corresponding Channel options current states.
		/// </summary>
		private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, List<int>>>
			queuedChannelEdits = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, List<int>>>
			{
				{AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, List<int>>()},
				{AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, List<int>>()}
			};

		/// <summary>
		/// Store the currently active Property options whilst clearing them
		/// </summary>
		private readonly List<AutoSection> clearedOptions = new List<AutoSection>();

		/// <summary>
		/// Store the contents of the Channel options whilst clearing them
		/// </summary>
		private readonly List<int> clearedChannels = new List<int>();
	
		/// <summary>
		/// Initialises a new instance of the <see cref="VectorInvokerBuilderType"/> class.
		/// </summary>
		/// <param name="owner">
		/// The parent for communication.
		/// </param>
		public VectorInvokerBuilderType(PageDesignerBuilderType owner)
		{
			// The owner supplies the trace source and the filter values, and applies the cleared
			// edits. Every bulk operation below depends on it.
			parent = owner;
		}
		
		/// <summary>
		/// Whether or not any Networks/Channels/Options are checked off.
		/// </summary>
		/// <param name="filterType">
		/// The Store/Recall type.
		/// </param>
		/// <returns>
		/// Whether or not anything is checked off.
		/// </returns>
		public bool DeleteClient(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
		{
			try
			{
				// Returns true if any network, option or channel entry is checked for this filter
				// type. Entries are only created on first toggle, so a fresh instance with empty
				// dictionaries returns false.
				return networkHeaderStates[filterType].Values.Contains(true) ||
				       optionHeaderStates[filterType].Values.Contains(true) ||
				       channelHeaderStates[filterType].Values.Any(AnyChecked);
			}
			catch (Exception ex)
			{
				parent.Trace.TraceEvent(TraceEventType.Error, 0, "AnyEdits failed because {0}", ex);
				
				// Unlike the bulk operations, this logs and then rethrows, so callers still see
				// the failure.
				throw;
			}
		}

		/// <summary>
		/// Apply the check off state of a single option if allowed.
		/// </summary>
		/// <param name="filterType">
		/// The Store/Recall type.
		/// </param>
		/// <param name="option">
		/// The property options
		/// </param>
		/// <param name="queueEdit">
		/// The check off state to apply.
		/// </param>
		/// <returns>
		/// Returns the check off state that has been set.
		/// </returns>
		public bool DeleteFunction(
			AutomationStoreRecallFilterViewModelBase.FilterType filterType,
			AutoSection option,
			bool queueEdit = false)
		{
			var dict = optionHeaderStates[filterType];
			
			// Adds the entry lazily as unchecked, so the first toggle of an option always produces
			// true.
			if (!dict.ContainsKey(option)) dict.Add(option, false); 

			bool checkValue;

			// With the all-columns edit active, a queued click first runs PublishQueue, which
			// flips that flag off. The click then forces checked instead of toggling.
			if (queueEdit && allColumnsEditStates[filterType])
			{
				PublishQueue(filterType);
				checkValue = true;
			}
			else checkValue = !dict[option];

			// Only queued calls touch the edit queue. Calls with queueEdit false, such as those
			// from PublishQueue, change the displayed state only.
			if (queueEdit)
			{
				if (checkValue)
				{
					if (!queuedOptionEdits[filterType].Contains(option))
						queuedOptionEdits[filterType].Add(option);
				}
				else
				{
					if (queuedOptionEdits[filterType].Contains(option))
						queuedOptionEdits[filterType].Remove(option);
				}
			}

			// The assignment yields the stored value, so the caller gets exactly what the
			// dictionary now holds.
			return dict[option] = checkValue;
		}

		/// <summary>
		/// Apply the check off state to a single Channel option
		/// </summary>
		/// <param name="filterType">
		/// The Store/Recall type
		/// </param>
		/// <param name="network">
		/// The Network
		/// </param>
		/// <param name="channel">
		/// The Channel options
		/// </param>
		/// <param name="queueEdit">
		/// The check off state to apply.
		/// </param>
		/// <returns>
		/// Returns the check off state that has been set.
		/// </returns>
		public bool BuildImage(
			AutomationStoreRecallFilterViewModelBase.FilterType filterType,
			AssignerRegularity network,
			int channel,
			bool queueEdit = false)
		{
			// Is this channel the outcome of toggleing a network header button?
			if (channel == parentName) return ToggleNetworkEdit(filterType, network, queueEdit);

			// Create new networks as required
			if (!channelHeaderStates[filterType].ContainsKey(network))
				channelHeaderStates[filterType].Add(network, new Dictionary<int, bool>());

			// Create new Channel items as required
			if (!channelHeaderStates[filterType][network].ContainsKey(channel))
				channelHeaderStates[filterType][network].Add(channel, false);

			// Mirrors DeleteFunction, but uses the row edit flag and a per-network channel queue.
			bool checkValue;

			// Update Channel header edit queue states and get the new check value
			if (queueEdit && allRowsEditStates[filterType])
			{
				// PrintPage flips allRowsEditStates off, so the next queued click toggles normally
				// again.
				PrintPage(filterType);
				checkValue = true;
			}
			else checkValue = !channelHeaderStates[filterType][network][channel];

			if (queueEdit)
			{
				var transitionGroup = queuedChannelEdits[filterType];

				if (checkValue)
				{
					// Does this network exist in the queue list for add/remove?
					if (!transitionGroup.ContainsKey(network))
						transitionGroup.Add(network, new List<int>());

					// Does this Channel exist in this queue list for add/remove?
					if (!transitionGroup[network].Contains(channel))
						transitionGroup[network].Add(channel);
				}
				else
				{
					// Unchecking leaves an empty list behind for the network rather than removing
					// the key. IsQueued only checks membership, so the empty list is harmless.
					if (transitionGroup.ContainsKey(network) && transitionGroup[network].Contains(channel))
						transitionGroup[network].Remove(channel);
				}
			}

			// Update Channel option's states
			return channelHeaderStates[filterType][network][channel] = checkValue;
		}

		/// <summary>
		/// Handles the network header as a channel numbered parentName. Its queue entry shares the
		/// same list as the network's channels.
		/// </summary>
		private bool ToggleNetworkEdit(
			AutomationStoreRecallFilterViewModelBase.FilterType filterType,
			AssignerRegularity network,
			bool queueEdit)
		{
			var dict = networkHeaderStates[filterType];
			
			// Create new items as required
			if (!dict.ContainsKey(network)) dict.Add(network, false);

			bool checkValue;

			// Update Network header edit queue states and get the new check value
			if (queueEdit && allRowsEditStates[filterType])
			{
				PrintPage(filterType);
				checkValue = true;
			}
			else checkValue = !dict[network];

			if (queueEdit)
			{
				var transitionGroup = queuedChannelEdits[filterType];

				if (checkValue)
				{
					// Does this network exist in the queue list for add/remove?
					if (!transitionGroup.ContainsKey(network))
						transitionGroup.Add(network, new List<int>());

					// Does the network header exist in this queue list for add/remove?
					if (!transitionGroup[network].Contains(parentName))
						transitionGroup[network].Add(parentName);
				}
				else
				{
					// Checks the key first, because a network may never have been queued.
					if (transitionGroup.ContainsKey(network) && transitionGroup[network].Contains(parentName))
						transitionGroup[network].Remove(parentName);
				}
			}

			// Update network header button states
			return dict[network] = checkValue;
		}

		/// <summary>
		/// Apply the check off states for a signal add/remove action after the corresponding 
		/// header has been toggled
		/// </summary>
		/// <param name="filterType">
		/// The Store/Recall type.
		/// </param>
		public void PublishQueue(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
		{
			try
			{
				// clearedOptions makes sure each option is toggled only once, even when the same
				// section appears under several networks.
				clearedOptions.Clear();

				var filterValues = parent.BuildViewAndClearCommand();
				// With no filter values, this returns before the flag flip, so the column edit
				// state stays as it was.
				if (filterValues == null) return;

				foreach (var network in filterValues.Store)
				{
					foreach (var section in network.Value)
					{
						// Options already queued by the user are skipped, so their queued state
						// survives the bulk pass.
						if (!clearedOptions.Contains(section.Key) && !queuedOptionEdits[filterType].Contains(section.Key))
						{
							clearedOptions.Add(section.Key);

							// The call passes queueEdit false, so it only toggles the displayed
							// state and never re-enters PublishQueue or alters the queue.
							DeleteFunction(filterType, section.Key);
						}
					}
				}

				// The owner applies the clear before the flag flips. If anything above throws, the
				// exception is logged and swallowed, and the flag keeps its old value.
				parent.LoadDockingPaneAndClearCommand(filterType);
				allColumnsEditStates[filterType] = !allColumnsEditStates[filterType];
			}
			catch (Exception ex)
			{
				parent.Trace.TraceEvent(TraceEventType.Error, 0, "ToggleAllColumnEdit failed because {0}", ex);
			}

		}

		/// <summary>
		/// Apply the check off states for a channel add/remove action after the corresponding 
		/// row header has been toggled
		/// </summary>
		/// <param name="filterType">
		/// The Store/Recall type.
		/// </param>
		public void PrintPage(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
		{
			try
			{
				var filterValues = parent.BuildViewAndClearCommand();
				// As in PublishQueue, a null result leaves allRowsEditStates unchanged.
				if (filterValues == null) return;

				foreach (var network in filterValues.Store)
				{
					// Each network is handled on its own. ClearNetworkRows reuses the shared
					// clearedChannels list, so it must not run in parallel with ChangeNode.
					ClearNetworkRows(filterType, network.Key, network.Value);
				}

				parent.LoadDockingPaneAndClearCommand(filterType);
				// The flip happens only after every network has been processed without an
				// exception.
				allRowsEditStates[filterType] = !allRowsEditStates[filterType];
			}
			catch (Exception ex)
			{
				parent.Trace.TraceEvent(TraceEventType.Error, 0, "ToggleAllRowsEdit failed because {0}", ex);
			}
		}

		/// <summary>
		/// Prunes queued channel edits for the selected network down to channels that still have a
		/// display number, in both Store and Recall.
		/// </summary>
		public void ChangeNode(AssignerRegularity selectedNetwork)
		{
			try
			{
				var filterValues = parent.BuildViewAndClearCommand();
				if (filterValues == null) return;

				// Shared scratch list, also used by ClearNetworkRows, so it is cleared before each
				// use.
				clearedChannels.Clear();

				foreach (var network in filterValues.Store.Where(value => value.Key == selectedNetwork))
				{
					foreach (var section in network.Value)
					{
						foreach (var channel in section.Value)
						{
							var number = PathNumMapViewModel.Instance.GetDisplayNumber(network.Key, channel.Key);

							// A display number of -1 means the channel is not mapped, so its
							// queued edits are dropped below.
							if (number == -1) continue;
							if (!clearedChannels.Contains(channel.Key)) clearedChannels.Add(channel.Key);
						}
					}

					// Only the first entry matching the selected network is considered.
					break;
				}

				// Removes queued entries missing from clearedChannels. The parentName header entry
				// is kept.
				RemoveStaleQueuedChannels(AutomationStoreRecallFilterViewModelBase.FilterType.Store, selectedNetwork, clearedChannels);
				RemoveStaleQueuedChannels(AutomationStoreRecallFilterViewModelBase.FilterType.Recall, selectedNetwork, clearedChannels);
			}
			catch (Exception ex)
			{
				parent.Trace.TraceEvent(TraceEventType.Error, 0, "UpdateManualSetRowEdits failed because {0}", ex);
			}
		}

		private void RemoveStaleQueuedChannels(
			AutomationStoreRecallFilterViewModelBase.FilterType filterType,
			AssignerRegularity network,
			ICollection<int> validChannels)
		{
			if (!queuedChannelEdits[filterType].ContainsKey(network)) return;
			
			// Works on a copy, because removing from a List while enumerating it throws.
			var removeChannels = queuedChannelEdits[filterType][network].ToArray();
			
			foreach (var channel in removeChannels)
			{
				if (channel != parentName && !validChannels.Contains(channel))
					queuedChannelEdits[filterType][network].Remove(channel);
			}
		}

		private void ClearNetworkRows(
			AutomationStoreRecallFilterViewModelBase.FilterType filterType,
			AssignerRegularity network,
			Dictionary<AutoSection, Dictionary<int, bool>> sections)
		{
			// The network header is toggled only when it is not queued, which keeps a user's
			// queued header edit intact.
			var networkChecked = IsQueued(filterType, network, parentName);
			if (!networkChecked)
				BuildImage(filterType, network, parentName, false);

			// Cleared per network, so a channel number toggled in one network does not block it in
			// another.
			clearedChannels.Clear();

			var channels = sections.SelectMany(section => section.Value.Keys
				.Where(channel => !clearedChannels.Contains(channel))
				.Where(channel => !IsQueued(filterType, network, channel))).Distinct().ToArray();

			foreach (var channel in channels)
			{
				clearedChannels.Add(channel);
				// The call passes queueEdit false, so only displayed states change and the queue
				// is left alone.
				BuildImage(filterType, network, channel, false);
			}
		}

		/// <summary>
		/// True only when the network has a queue list that holds this channel, or parentName for
		/// the header.
		/// </summary>
		private bool IsQueued(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity network, int channel)
		{
			return queuedChannelEdits[filterType].ContainsKey(network) &&
				queuedChannelEdits[filterType][network].Contains(channel);
		}
		
		/// <summary>
		/// Is this network group's header button or the option's header button checked off?
		/// </summary>
		/// <param name="filterType">
		/// The Store/Recall type
		/// </param>
		/// <param name="network">
		/// The Network
		/// </param>
		/// <param name="option">
		/// The property options
		/// </param>
		/// <returns>
		/// <c>true</c> if the Network's or the option's check box is set otherwise <c>false</c>
		/// </returns>
		public bool UncheckDisk(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity network, AutoSection option)
		{
			return networkHeaderStates[filterType].TryGetValueOrDefault(network) ||
				optionHeaderStates[filterType].TryGetValueOrDefault(option);
		}

		/// <summary>
		/// Whether or not edits to the state of the network or channels captured in the manual
		/// set within the store/recall filter need publishing to the core.
		/// </summary>
		/// <param name="filterType">
		/// The Store/Recall type.
		/// </param>
		/// <param name="network">
		/// The network.
		/// </param>
		/// <returns>
		/// Whether the edits to the manual set need update sending to core.
		/// </returns>
		public bool EditProcess(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity network)
		{
			// True once any channel or header of the network has been toggled at least once,
			// whether it is now checked or not.
			return channelHeaderStates[filterType].ContainsKey(network) ||
				networkHeaderStates[filterType].ContainsKey(network);
		}

		/// <summary>
		/// Is this Channel option header button checked off?
		/// </summary>
		/// <param name="filterType">
		/// The Store/Recall type
		/// </param>
		/// <param name="network">
		/// The Network
		/// </param>
		/// <param name="channel">
		/// The Channel
		/// </param>
		/// <returns>
		/// <c>true</c> if the Channel's check box is set otherwise <c>false</c>
		/// </returns>
		public bool UncheckGroup(
			AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity network, int channel)
		{
			// The ContainsKey guard avoids a KeyNotFoundException for networks that were never
			// touched.
			return channelHeaderStates[filterType].ContainsKey(network) &&
				   channelHeaderStates[filterType][network].TryGetValueOrDefault(channel);
		}

		/// <summary>
		/// Is this Property option header button checked off?
		/// </summary>
		/// <param name="filterType">
		/// The Store/Recall type
		/// </param>
		/// <param name="option">
		/// The property options
		/// </param>
		/// <returns>
		/// <c>true</c> if the option's check box is set otherwise <c>false</c>
		/// </returns>
		public bool FreeTemplate(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AutoSection option)
		{
			return optionHeaderStates[filterType].TryGetValueOrDefault(option);
		}

		/// <summary>
		/// Is this network's (not) manual store/recall header button checked off?
		/// </summary>
		/// <param name="filterType">
		/// The Store/Recall type.
		/// </param>
		/// <param name="network">
		/// The Network options
		/// </param>
		/// <returns>
		/// <c>true</c> if the network's (not) manual store/recall header button is checked off otherwise <c>false</c>
		/// </returns>
		public bool SplitNetwork(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity network)
		{
			return networkHeaderStates[filterType].TryGetValueOrDefault(network);
		}

		/// <summary>
		/// Used as a method group in DeleteClient to test each network's channel states.
		/// </summary>
		private static bool AnyChecked(Dictionary<int, bool> channelStates)
		{
			return channelStates.Values.Contains(true);
		}

		/// <summary>
		/// Implemented by the owning view model. BuildViewAndClearCommand may return null, and
		/// callers treat null as nothing to do.
		/// </summary>
		public interface PageDesignerBuilderType
		{
			SeverityTraceSource Trace { get; }

			SceneFilterValueEventArgs BuildViewAndClearCommand();

			bool LoadDockingPaneAndClearCommand(AutomationStoreRecallFilterViewModelBase.FilterType filterType);
		}
	}
}

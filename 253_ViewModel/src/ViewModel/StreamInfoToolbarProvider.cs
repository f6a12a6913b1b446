/*
 * Builds the "Path Live" menu tree and caches one per menu type. ShowTreeNode looks the type up
 * under a lock and calls CleanNode only on a miss, storing the result, so each type's tree is
 * built once and the same instance is returned afterwards. CleanNode walks three assigner groups
 * and, for each index of each group, adds a "Tx Mode" submenu of three items. Only for the
 * InputBlock type does it also add a "Mic Live" submenu of four items.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.NetworkTypes.Architecture.DomainInterface;
using PRIRORA.UtilsLib;

namespace ViewModel
{
	internal sealed class StreamInfoToolbarProvider : DomainManagerToolbarProvider
	{
		/// <summary>
		/// Built trees keyed by menu type; entries are only added, never removed, and are guarded
		/// by previousSession.
		/// </summary>
		private readonly Dictionary<MenuListsManager.EventMenuType, MenuListNode> firstVersion = new Dictionary<MenuListsManager.EventMenuType, MenuListNode>();
		private readonly object previousSession = new object();

		#region Construction

		public StreamInfoToolbarProvider()
		{
		}

		#endregion Construction

		#region Public methods

		public MenuListNode ShowTreeNode(MenuListsManager.EventMenuType lockCache)
		{
			MenuListNode result;

			// Lookup, build and insert all run under one lock, so two first calls for the same
			// type can't both build, and the dictionary is not changed by two of these calls at
			// once.
			lock(previousSession)
			{
				if(!firstVersion.TryGetValue(lockCache, out result))
				{
					result = CleanNode(lockCache);
					firstVersion[lockCache] = result;
				}
			}

			// Callers get the cached instance itself, so any change they make to it is seen by
			// later calls for the same type.
			return result;

		}

		#endregion Public methods

		#region Private methods

		private MenuListNode CleanNode(MenuListsManager.EventMenuType lockCache)
		{
			MenuListNode rootNode = UpdateVector("Path Live");
			// Each entry pairs an assigner group with the label used for that group's nodes.
			var regulars = new Dictionary<AssignerRegularity, string>
			{
				{ AssignerRegularity.Global, "Path Live Global" },
				{ AssignerRegularity.MicLiveGroup, "Studio" },
				{ AssignerRegularity.MonitorLiveGroup, "Control Monitor"}
			};

			foreach(KeyValuePair<AssignerRegularity, string> regular in regulars)
			{
				AssignerRegularity group = regular.Key;
				string groupRootString = regular.Value;

				foreach(int index in AssignerRegularityHelper.AllRegulars(group))
				{
					// The index is appended only when the group has more than one regular: index 2
					// of such a Studio group gives "Studio 2", while a one-regular Global group
					// keeps just "Path Live Global".
					string groupIndexRootString = groupRootString + (AssignerRegularityHelper.NumRegulars(group) > 1
						? " " + index.ToString()
						: string.Empty);

						MenuListNode groupIndexRoot = UpdateVector(groupIndexRootString);

						MenuListNode txRoot = UpdateVector("Tx Mode");
						// The prefix makes each item's last argument a full text such as "Studio
						// 2: Tx Mode On Air", so items with the same short label differ across
						// groups.
						string txPrefix = groupIndexRootString + ": Tx Mode ";

						{ // TransmissionMode: off
							var menuItem = new SoftKeyFunctionMenuItem("Off", "TransmissionModeOff", group, index, 0, AssignerFunctionLocation.Quickbar,
								false, null, null, txPrefix + "Off");
							txRoot.AddChild(new FunctionMenuListNode(menuItem));
						}

						{ // TransmissionMode: rehearsal
							var menuItem = new SoftKeyFunctionMenuItem("Rehearsal", "TransmissionModeRehearsal", group, index, 0, AssignerFunctionLocation.Quickbar,
								false, null, null, txPrefix + "Rehearsal");
							txRoot.AddChild(new FunctionMenuListNode(menuItem));
						}

						{ // TransmissionMode: on air
							var menuItem = new SoftKeyFunctionMenuItem("On Air", "TransmissionModeOnAir", group, index, 0, AssignerFunctionLocation.Quickbar,
								false, null, null, txPrefix + "On Air");
							txRoot.AddChild(new FunctionMenuListNode(menuItem));
						}

						groupIndexRoot.AddChild(txRoot);

						// Other menu types get only the Tx Mode submenu under each group index.
						if(lockCache == MenuListsManager.EventMenuType.InputBlock)
						{

							MenuListNode micRoot = UpdateVector("Mic Live");
							{
								var menuItem = new SoftKeyFunctionMenuItem("Mic Live", "PathLive", group, index, 0, AssignerFunctionLocation.Quickbar, false, null, null,
									groupIndexRootString + ": Mic Live");
								micRoot.AddChild(new FunctionMenuListNode(menuItem));
							}

							// Yields texts like "Studio 2: Live&Tx Mode Rehearsal" for the three
							// combined items, while the first item's text ends in ": Mic Live".
							string livePrefix = groupIndexRootString + ": Live&Tx Mode ";
							{
								var menuItem = new SoftKeyFunctionMenuItem("Live & Off", "PathLiveAndTransmissionModeOff", group, index, 0, AssignerFunctionLocation.Quickbar,
									false, null, null, livePrefix + "Off");
								micRoot.AddChild(new FunctionMenuListNode(menuItem));
							}

							{
								var menuItem = new SoftKeyFunctionMenuItem("Live & Rehearsal", "PathLiveAndTransmissionModeRehearsal", group, index, 0, AssignerFunctionLocation.Quickbar,
									false, null, null, livePrefix + "Rehearsal");
								micRoot.AddChild(new FunctionMenuListNode(menuItem));
							}
							{
								var menuItem = new SoftKeyFunctionMenuItem("Live & On Air", "PathLiveAndTransmissionModeOnAir", group, index, 0, AssignerFunctionLocation.Quickbar,
									false, null, null, livePrefix + "On Air");
								micRoot.AddChild(new FunctionMenuListNode(menuItem));
							}

							groupIndexRoot.AddChild(micRoot);
						}

						rootNode.AddChild(groupIndexRoot);
					}
			}

			return rootNode;
		}

		#endregion Private methods
	}
}

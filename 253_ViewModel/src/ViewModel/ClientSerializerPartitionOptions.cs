/*
 * Builds, for each event menu type, a "Path Live" menu tree with one node per regularity instance.
 * Each instance node holds a "Tx Mode" group of three soft-key items, and for EventDestination
 * only, a "Mic Live" group of four more. TogglePartition is the public entry point. It builds the
 * tree through AllocateEditor on the first request for a menu type, caches it under a lock, and
 * returns that same instance on every later call. Group nodes come from the inherited
 * DisposeAssembly factory.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
	internal sealed class ClientSerializerPartitionOptions : FileAttributePartitionOptions
	{
		/// <summary>
		/// Holds one tree per menu type. A cached tree is shared by every caller, so a change a
		/// caller makes to it is seen by all later calls for that type.
		/// </summary>
		private readonly Dictionary<MenuListsManager.EventMenuType, MenuListNode> propStoreList = new Dictionary<MenuListsManager.EventMenuType, MenuListNode>();
		/// <summary>
		/// Lock object that guards only the cache dictionary.
		/// </summary>
		private readonly object lastUrl = new object();

		public ClientSerializerPartitionOptions ()
		{
		}

		/// <summary>
		/// The lookup and the build both run inside one lock, so two concurrent first calls for the
		/// same type cannot build two separate trees.
		/// </summary>
		public MenuListNode TogglePartition (MenuListsManager.EventMenuType activeSession)
		{
			MenuListNode node;
			lock (lastUrl)
			{
				if (!propStoreList.TryGetValue(activeSession, out node))
				{
					node = AllocateEditor(activeSession);
					propStoreList[activeSession] = node;
				}
			}

			return node;
		}

		private MenuListNode AllocateEditor (MenuListsManager.EventMenuType activeSession)
		{
			var result = DisposeAssembly("Path Live");

			// Maps each regularity to the caption prefix of its nodes. Adding an entry adds that
			// regularity's instances to the menu.
			var assignerRegularityPathLiveType = new Dictionary<AssignerRegularity,string>();
			assignerRegularityPathLiveType.Add(AssignerRegularity.Generic, "Path Live Global");
			assignerRegularityPathLiveType.Add(AssignerRegularity.StudioWideSource, "Studio");
			assignerRegularityPathLiveType.Add(AssignerRegularity.StudioWideOutput, "Control Monitor");
			foreach (var pathLivetype in assignerRegularityPathLiveType)
			{
				var regularity = pathLivetype.Key;
				var regularityNode = pathLivetype.Value;
				
				foreach (int i in AssignerRegularityHelper.AllRegulars(regularity))
				{
					// The instance number is appended only when the regularity has more than one
					// instance. With one instance the caption is "Studio"; with several, instance
					// 2 gets "Studio 2".
					var caption = regularityNode + (AssignerRegularityHelper.NumRegulars(regularity) > 1 ? " " + i : string.Empty);
					var live = DisposeAssembly(caption);

					var txMode = DisposeAssembly("Tx Mode");
					// The trailing space makes the full item captions read, for example, "Studio
					// 2: Tx Mode On Air".
					var txModeCaption = caption + ": Tx Mode ";

					// Every item carries the regularity and the instance number i. The last
					// argument is the full caption built from the prefix, so each item stays
					// distinguishable outside the tree.
					var txModeOff = new SoftKeyFunctionMenuItem("Off", "TransmissionModeOff", regularity, i, 0, AssignerFunctionLocation.Color, false, null, null, txModeCaption + "Off");
					txMode.AddChild(new FunctionMenuListNode(txModeOff));
					var txModeRehearsal = new SoftKeyFunctionMenuItem("Rehearsal", "TransmissionModeRehearsal", regularity, i, 0, AssignerFunctionLocation.Color, false, null, null, txModeCaption + "Rehearsal");
					txMode.AddChild(new FunctionMenuListNode(txModeRehearsal));
					var txModeOnAir = new SoftKeyFunctionMenuItem("On Air", "TransmissionModeOnAir", regularity, i, 0, AssignerFunctionLocation.Color, false, null, null, txModeCaption + "On Air");
					txMode.AddChild(new FunctionMenuListNode(txModeOnAir));

					live.AddChild(txMode);

					// Other menu types get only the Tx Mode group under each instance.
					if (activeSession == MenuListsManager.EventMenuType.EventDestination)
					{
						var queueLive = DisposeAssembly("Mic Live");

						var micLive = new SoftKeyFunctionMenuItem("Mic Live", "PathLive", regularity, i, 0, AssignerFunctionLocation.Color, false, null, null, caption + ": Mic Live");
						queueLive.AddChild(new FunctionMenuListNode(micLive));

						var liveTxModeCaption = caption + ": Live&Tx Mode ";
						var liveAndTxModeOff = new SoftKeyFunctionMenuItem("Live & Off", "PathLiveAndTransmissionModeOff", regularity, i, 0, AssignerFunctionLocation.Color, false, null, null, liveTxModeCaption + "Off");
						queueLive.AddChild(new FunctionMenuListNode(liveAndTxModeOff));
						var liveAndTxModeRehearsal = new SoftKeyFunctionMenuItem("Live & Rehearsal", "PathLiveAndTransmissionModeRehearsal", regularity, i, 0, AssignerFunctionLocation.Color, false, null, null, liveTxModeCaption + "Rehearsal");
						queueLive.AddChild(new FunctionMenuListNode(liveAndTxModeRehearsal));
						var liveAndTxModeOnAir = new SoftKeyFunctionMenuItem("Live & On Air", "PathLiveAndTransmissionModeOnAir", regularity, i, 0, AssignerFunctionLocation.Color, false, null, null, liveTxModeCaption + "On Air");
						queueLive.AddChild(new FunctionMenuListNode(liveAndTxModeOnAir));

						live.AddChild(queueLive);
					}

					// The instance node is appended only after all its groups are attached.
					result.AddChild(live);
				}				
			}

			return result;
		}
	}
}

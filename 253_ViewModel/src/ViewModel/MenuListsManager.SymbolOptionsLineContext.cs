/*
 * Builds and caches the "Path Live" menu tree for each event menu type, lazily under a lock in the
 * same way as the automation context. The tree has one path submenu per regular of the Global,
 * Studio and Control Monitor assigners, each with a three-item "Tx Mode" submenu. Only for
 * EventSource does each path also get a "Mic Live" submenu.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.NetworkTypes.MiscAssignerArgs;


namespace ViewModel
{
	internal sealed class SymbolOptionsLineContext : ConditionServiceLineContext
	{
		private readonly Dictionary<MenuListsManager.EventMenuType, MenuListNode> rootQuery = new Dictionary<MenuListsManager.EventMenuType, MenuListNode>();
		private readonly object versionCount = new object();

		public SymbolOptionsLineContext()
		{
		}

		public MenuListNode DisableProcess(MenuListsManager.EventMenuType captionID)
		{
			// The lookup, the build and the return all happen inside the lock, so each type is
			// built at most once.
			lock (this.versionCount)
			{
				MenuListNode result;
				if (!this.rootQuery.TryGetValue(captionID, out result))
				{
					result = this.DisconnectTreeNode(captionID);
					this.rootQuery[captionID] = result;
				}
				return result;
			}
		}

		private MenuListNode DisconnectTreeNode(MenuListsManager.EventMenuType captionID)
		{
			
				var options = RegisterTextFile("Path Live");
			// Each assigner maps to its caption prefix. The regularity is passed to every item so
			// the function targets that assigner's paths.
			var pathAssigners = new Dictionary<AssignerRegularity, string> { { AssignerRegularity.Global, "Path Live Global" }, { AssignerRegularity.Studio, "Studio" }, { AssignerRegularity.ControlMonitorSource, "Control Monitor" } };
			foreach (var pathAssigner in pathAssigners)
			{
				var regularity = pathAssigner.Key;
				var label = pathAssigner.Value;
				int numPaths = regularity.NumRegulars();
				foreach (int i in regularity.AllRegulars())
				{
					// The index is appended only when the assigner has more than one regular. With
					// two Studio regulars the captions are "Studio " plus each index; with one the
					// caption is just "Studio".
					string text = label + ((numPaths > 1) ? (" " + i) : string.Empty);
					var path = RegisterTextFile(text);
					var packetHeader = RegisterTextFile("Tx Mode");
					// For Studio index 2 this yields menu-list names such as "Studio 2: Tx Mode On
					// Air".
					var menuListName = text + ": Tx Mode ";
					var offSoftKeyFunctionMenuItem = new SoftKeyFunctionMenuItem("Off",
						"TransmissionModeOff",
						regularity,
						i,
						0,
						AssignerFunctionLocation.Softkey,
						false, null, null, menuListName + "Off");
					packetHeader.AddChild(new FunctionMenuListNode(offSoftKeyFunctionMenuItem));
					var rehearsalSoftKeyFunctionMenuItem = new SoftKeyFunctionMenuItem("Rehearsal",
						"TransmissionModeRehearsal",
						regularity,
						i,
						0,
						AssignerFunctionLocation.Softkey,
						false, null, null, menuListName + "Rehearsal");
					packetHeader.AddChild(new FunctionMenuListNode(rehearsalSoftKeyFunctionMenuItem));
					var onAirSoftKeyFunctionMenuItem = new SoftKeyFunctionMenuItem("On Air",
						"TransmissionModeOnAir",
						regularity,
						i,
						0,
						AssignerFunctionLocation.Softkey,
						false, null, null, menuListName + "On Air");
					packetHeader.AddChild(new FunctionMenuListNode(onAirSoftKeyFunctionMenuItem));
					path.AddChild(packetHeader);

					// Mic Live holds the plain live toggle plus three items that set live and a
					// transmission mode together.
					if (captionID == MenuListsManager.EventMenuType.EventSource)
					{
						var micLive = RegisterTextFile("Mic Live");
						var micLiveSoftKeyFunctionMenuItem = new SoftKeyFunctionMenuItem("Mic Live",
							"PathLive",
							regularity,
							i,
							0,
							AssignerFunctionLocation.Softkey,
							false, null, null, text + ": Mic Live");
						micLive.AddChild(new FunctionMenuListNode(micLiveSoftKeyFunctionMenuItem));

						// This gives names like "Studio 2: Live&Tx Mode Off". The plain Mic Live
						// item instead uses the path text plus ": Mic Live".
						var micLiveSubMenu = text + ": Live&Tx Mode ";
						var micLiveOffsoftoffSoftKeyFunctionMenuItem = new SoftKeyFunctionMenuItem("Live & Off",
							"PathLiveAndTransmissionModeOff",
							regularity,
							i,
							0,
							AssignerFunctionLocation.Softkey,
							false, null, null, micLiveSubMenu + "Off");
						micLive.AddChild(new FunctionMenuListNode(micLiveOffsoftoffSoftKeyFunctionMenuItem));
						var liveAndFullRehearshalSoftKeyFunctionMenuItem = new SoftKeyFunctionMenuItem("Live & Rehearsal",
							"PathLiveAndTransmissionModeRehearsal",
							regularity,
							i,
							0,
							AssignerFunctionLocation.Softkey,
							false, null, null, micLiveSubMenu + "Rehearsal");
						micLive.AddChild(new FunctionMenuListNode(liveAndFullRehearshalSoftKeyFunctionMenuItem));
						var liveAndOnAirSoftKeyFunctionMenuItem = new SoftKeyFunctionMenuItem("Live & On Air",
							"PathLiveAndTransmissionModeOnAir",
							regularity,
							i,
							0,
							AssignerFunctionLocation.Softkey,
							false, null, null, micLiveSubMenu + "On Air");
						micLive.AddChild(new FunctionMenuListNode(liveAndOnAirSoftKeyFunctionMenuItem));

						path.AddChild(micLive);
					}

					// Paths are added flat under the root, one after another for all three
					// assigners.
					options.AddChild(path);
				}
			}
			return options;
		}
	}
}

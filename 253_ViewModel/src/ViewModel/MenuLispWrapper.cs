/*
 * Builds the menu trees of assignable soft-key functions for automation, path-live/transmission
 * modes, redundancy switching and signal switchers. Every leaf is a FunctionMenuListNode wrapping
 * a SoftKeyFunctionMenuItem, and every branch comes from the shared PublishAssembly helper in the
 * abstract base class. The two event-type-aware builders cache one tree per EventMenuType behind a
 * lock, so the first request for a type builds it and later requests get the same node objects.
 * The two static builders create a fresh tree on every call and keep no state.
 */
using System;
using System.Collections.Generic;
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.UtilsLib;

namespace ViewModel
{
	#region Options
	/// <summary>
	/// Builds and caches the "Dynamic Automation" tree, whose content depends on the requested
	/// EventMenuType.
	/// </summary>
	internal sealed class OptionsSettingsBookmarkConverter : ContextFactoryBookmarkConverter
	{
		/// <summary>
		/// One built tree per menu type; entries are added but never removed, so a tree is built at
		/// most once per type for the life of this instance.
		/// </summary>
		private readonly Dictionary<MenuListsManager.EventMenuType, MenuListNode> menuCache = new Dictionary<MenuListsManager.EventMenuType, MenuListNode>();
		private readonly object cacheLock = new object();

		public MenuListNode DeleteOutline(MenuListsManager.EventMenuType parentUri)
		{
			MenuListNode menu;
			// The check and the build both happen inside the lock, so two threads asking for the
			// same type cannot both build it. Concurrent requests for other types wait until the
			// build finishes.
			lock (cacheLock)
			{
				if (!menuCache.TryGetValue(parentUri, out menu))
				{
					menu = ResolveMenuItem(parentUri);
					// Later callers receive this same MenuListNode instance, so any change a
					// caller makes to the tree is seen by every other caller of that type.
					menuCache[parentUri] = menu;
				}
			}

			return menu;
		}

		/// <summary>
		/// Returns a root holding the "Global commands" branch followed by a "Modes" branch with
		/// one category per automation block.
		/// </summary>
		private MenuListNode ResolveMenuItem(MenuListsManager.EventMenuType parentUri)
		{
			MenuListNode root = PublishAssembly("Dynamic Automation");
			// Passed as the category argument of each global command. The mode entries instead
			// pass null there and build a full per-entry category string in the last argument.
			string catString = "Automation";
			MenuListNode globalCommands = PublishAssembly("Global commands");

			var autoEnable = new SoftKeyFunctionMenuItem("Auto Enable", "AutomationEnable", AssignerRegularity.AssignerRegularity_Global, 0, 0,
			                                             AssignerFunctionLocation.BtnFunctionTable, false, catString, null, null);
			globalCommands.AddChild(new FunctionMenuListNode(autoEnable));
			var autoglide = new SoftKeyFunctionMenuItem("Autoglide", "AutoglideEnabled", AssignerRegularity.AssignerRegularity_Global, 0, 0,
			                                            AssignerFunctionLocation.BtnFunctionTable, false, catString, null, null);
			globalCommands.AddChild(new FunctionMenuListNode(autoglide));

			// Only the EventDestination menu gets the mix, section, discard and revert commands.
			// Other types get just Auto Enable, Autoglide and Write on Touch, in that order.
			if (parentUri == MenuListsManager.EventMenuType.EventDestination)
			{
				var newMix = new SoftKeyFunctionMenuItem("New Mix", "AutomationNewMix", AssignerRegularity.AssignerRegularity_Global, 0, 0,
				                                         AssignerFunctionLocation.BtnFunctionTable, false, catString, null, null);
				globalCommands.AddChild(new FunctionMenuListNode(newMix));
				var allReplay = new SoftKeyFunctionMenuItem("All Replay", "AllReplay", AssignerRegularity.AssignerRegularity_Global, 0, 0,
				                                            AssignerFunctionLocation.BtnFunctionTable, false, catString, null, null);
				globalCommands.AddChild(new FunctionMenuListNode(allReplay));
				var storeMix = new SoftKeyFunctionMenuItem("Store Mix", "StoreMix", AssignerRegularity.AssignerRegularity_Global, 0, 0,
				                                           AssignerFunctionLocation.BtnFunctionTable, false, catString, null, null);
				globalCommands.AddChild(new FunctionMenuListNode(storeMix));
				var startSection = new SoftKeyFunctionMenuItem("Set Section Start", "SetSectionStart", AssignerRegularity.AssignerRegularity_Global, 0, 0,
				                                               AssignerFunctionLocation.BtnFunctionTable, false, catString, null, null);
				globalCommands.AddChild(new FunctionMenuListNode(startSection));
				var startSectionClear = new SoftKeyFunctionMenuItem("Clear Section Start", "ClearSectionStart", AssignerRegularity.AssignerRegularity_Global, 0, 0,
				                                                    AssignerFunctionLocation.BtnFunctionTable, false, catString, null, null);
				globalCommands.AddChild(new FunctionMenuListNode(startSectionClear));
				var discard = new SoftKeyFunctionMenuItem("Discard", "Discard", AssignerRegularity.AssignerRegularity_Global, 0, 0,
				                                          AssignerFunctionLocation.BtnFunctionTable, false, catString, null, null);
				globalCommands.AddChild(new FunctionMenuListNode(discard));
				var revert = new SoftKeyFunctionMenuItem("Revert", "LoadRevertMixPass", AssignerRegularity.AssignerRegularity_Global, 0, 0,
				                                         AssignerFunctionLocation.BtnFunctionTable, false, catString, null, null);
				globalCommands.AddChild(new FunctionMenuListNode(revert));
			}

			var writeOnTouch = new SoftKeyFunctionMenuItem("Write on Touch", "WriteOnTouch", AssignerRegularity.AssignerRegularity_Global, 0, 0,
			                                               AssignerFunctionLocation.BtnFunctionTable, false, catString, null, null);
			globalCommands.AddChild(new FunctionMenuListNode(writeOnTouch));

			root.AddChild(globalCommands);

			MenuListNode modesNode = PublishAssembly("Modes");
			// The array order sets the order of the block categories under "Modes".
			var knownBlocks = new[] {AutoBlock.Solo, AutoBlock.BlockFader, AutoBlock.MencoderAlphaButton, AutoBlock.Mute, AutoBlock.Pan, AutoBlock.Speaker, AutoBlock.Start, AutoBlock.Studio};
			var knownModexes = new[]
			{
				AutomationMode.Trim,
				AutomationMode.Touch,
				AutomationMode.Latch,
				AutomationMode.Off,
				AutomationMode.Write,
				AutomationMode.Func
			};

			foreach (AutoBlock knownBlock in knownBlocks)
			{
				// The category label comes from the enum description, while the function name
				// below uses the enum's own name through string concatenation.
				string blockString = EnumExtensions.ToDescription(knownBlock);
				MenuListNode blockCategory = PublishAssembly(blockString);
				string blockCatString = catString + ": " + blockString + " ";
				foreach (AutomationMode knownMode in knownModexes)
				{
					// The function name joins the block and mode enum names. For example,
					// AutoBlock.Solo with AutomationMode.Touch gives "AutomationModeSolo.Touch",
					// and the category becomes "Automation: " plus the block description, a space
					// and the mode description.
					var modeEntry = new SoftKeyFunctionMenuItem(EnumExtensions.ToDescription(knownMode), "AutomationMode" + knownBlock + "." + knownMode,
					                                            AssignerRegularity.AssignerRegularity_Global, 0, 0, AssignerFunctionLocation.BtnFunctionTable,
					                                            false, null, null, blockCatString + EnumExtensions.ToDescription(knownMode));
					blockCategory.AddChild(new FunctionMenuListNode(modeEntry));
				}

				// Snap/Rollback is added after the six modes in each block. It uses the same name
				// pattern with the literal suffix ".Snap/Rollback", so it is not an AutomationMode
				// value.
				var snapEntry = new SoftKeyFunctionMenuItem("Snap/Rollback", "AutomationMode" + knownBlock + ".Snap/Rollback",
				                                            AssignerRegularity.AssignerRegularity_Global, 0, 0, AssignerFunctionLocation.BtnFunctionTable,
				                                            false, null, null, blockCatString + "Snap/Rollback");
				blockCategory.AddChild(new FunctionMenuListNode(snapEntry));
				modesNode.AddChild(blockCategory);
			}

			root.AddChild(modesNode);

			return root;
		}
	}
	#endregion

	#region Nodes
	/// <summary>
	/// Builds and caches the "Path Live" tree per EventMenuType, using the same lock-and-cache
	/// scheme as the options converter.
	/// </summary>
	internal sealed class NodeBookmarkConverter : ContextFactoryBookmarkConverter
	{
		private readonly Dictionary<MenuListsManager.EventMenuType, MenuListNode> menuCache = new Dictionary<MenuListsManager.EventMenuType, MenuListNode>();
		private readonly object cacheLock = new object();

		public MenuListNode RebuildConnection(MenuListsManager.EventMenuType parentUri)
		{
			MenuListNode menu;
			// The build runs under the lock, so each type's tree is built once and then shared by
			// all callers.
			lock (cacheLock)
			{
				if (!menuCache.TryGetValue(parentUri, out menu))
				{
					menu = BuildMenu(parentUri);
					menuCache[parentUri] = menu;
				}
			}

			return menu;
		}

		/// <summary>
		/// Adds one category per regular of each listed regularity. Each category holds a "Tx Mode"
		/// branch, plus a "Mic Live" branch when the menu type is EventDestination.
		/// </summary>
		private MenuListNode BuildMenu(MenuListsManager.EventMenuType parentUri)
		{
			MenuListNode root = PublishAssembly("Path Live");
			// Maps each regularity to the label prefix for its categories. The Global entry's
			// label doubles as the root name.
			var regularityNames = new Dictionary<AssignerRegularity, string>
			{
				{ AssignerRegularity.AssignerRegularity_Global, "Path Live Global" },
				{ AssignerRegularity.AssignerRegularity_Studio, "Studio" },
				{ AssignerRegularity.AssignerRegularity_StudioMonitorInput, "Control Monitor" }
			};

			foreach (KeyValuePair<AssignerRegularity, string> entry in regularityNames)
			{
				AssignerRegularity assignerRegularity = entry.Key;
				string regStr = entry.Value;
				// Each regular number becomes its own category, and that number is passed as the
				// fourth argument of every item built for it.
				foreach (int regular in assignerRegularity.AllRegulars())
				{
					// The number is added to the label only when the regularity has more than one
					// regular. A Studio regularity with several regulars gives "Studio 2", while a
					// single-regular Global gives plain "Path Live Global".
					string buttonString = regStr + (assignerRegularity.NumRegulars() > 1 ? " " + regular : string.Empty);
					MenuListNode nodeCategory = PublishAssembly(buttonString);

					MenuListNode nodeTransmissionRoot = PublishAssembly("Tx Mode");
					// The trailing space lets the mode name be added directly, giving for example
					// "Studio 2: Tx Mode On Air".
					string nodeTransmissionCategory = buttonString + ": Tx Mode ";

					var txModeOff = new SoftKeyFunctionMenuItem("Off", "TransmissionModeOff", assignerRegularity, regular, 0,
					                                            AssignerFunctionLocation.BtnFunctionTable, false, null, null,
					                                            nodeTransmissionCategory + "Off");
					nodeTransmissionRoot.AddChild(new FunctionMenuListNode(txModeOff));
					var txModeRehearsal = new SoftKeyFunctionMenuItem("Rehearsal", "TransmissionModeRehearsal", assignerRegularity, regular, 0,
					                                                  AssignerFunctionLocation.BtnFunctionTable, false, null, null, nodeTransmissionCategory + "Rehearsal");
					nodeTransmissionRoot.AddChild(new FunctionMenuListNode(txModeRehearsal));
					var txModeOnAir = new SoftKeyFunctionMenuItem("On Air", "TransmissionModeOnAir", assignerRegularity, regular, 0,
					                                              AssignerFunctionLocation.BtnFunctionTable, false, null, null, nodeTransmissionCategory + "On Air");
					nodeTransmissionRoot.AddChild(new FunctionMenuListNode(txModeOnAir));

					nodeCategory.AddChild(nodeTransmissionRoot);

					// Only EventDestination menus get the Mic Live toggle and the combined
					// live-plus-transmission-mode entries.
					if (parentUri == MenuListsManager.EventMenuType.EventDestination)
					{
						MenuListNode micLive = PublishAssembly("Mic Live");
						var nodeLiveButton = new SoftKeyFunctionMenuItem("Mic Live", "PathLive", assignerRegularity, regular, 0,
						                                                 AssignerFunctionLocation.BtnFunctionTable, false, null, null, buttonString + ": Mic Live");
						micLive.AddChild(new FunctionMenuListNode(nodeLiveButton));

						// The category strings here follow the pattern "<label>: Live&Tx Mode
						// <mode>", which differs from the menu captions of the form "Live &
						// <mode>".
						string liveCategory = buttonString + ": Live&Tx Mode ";
						var txModeOffLive = new SoftKeyFunctionMenuItem("Live & Off", "PathLiveAndTransmissionModeOff", assignerRegularity, regular, 0,
						                                                AssignerFunctionLocation.BtnFunctionTable, false, null, null, liveCategory + "Off");
						micLive.AddChild(new FunctionMenuListNode(txModeOffLive));
						var txModeRehearsalLive = new SoftKeyFunctionMenuItem("Live & Rehearsal", "PathLiveAndTransmissionModeRehearsal", assignerRegularity,
						                                                      regular, 0, AssignerFunctionLocation.BtnFunctionTable, false, null, null, liveCategory + "Rehearsal");
						micLive.AddChild(new FunctionMenuListNode(txModeRehearsalLive));
						var txModeOnAirLive = new SoftKeyFunctionMenuItem("Live & On Air", "PathLiveAndTransmissionModeOnAir", assignerRegularity,
						                                                  regular, 0, AssignerFunctionLocation.BtnFunctionTable, false, null, null, liveCategory + "On Air");
						micLive.AddChild(new FunctionMenuListNode(txModeOnAirLive));

						nodeCategory.AddChild(micLive);
					}

					root.AddChild(nodeCategory);
				}
			}

			return root;
		}
	}

	#endregion

	#region Function Layout
	/// <summary>
	/// Builds the "Redundancy Switching" tree from the current option flags each time it is called,
	/// with no caching.
	/// </summary>
	internal class FunctionLayoutBookmarkConverter : ContextFactoryBookmarkConverter
	{
		public static MenuListNode CleanAddin()
		{
			// When neither option is set, the root is still returned, but with no children.
			var root = PublishAssembly("Redundancy Switching");
			// Take and Release Active Control share one suffix and differ only in their
			// SwitchOn/SwitchOff prefix. They are added together when the backup audio server is
			// supported.
			if (Options.Options.SupportsBackupAudioServer)
			{
				root.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Take Active Control", "SwitchOn.DspConnectionPermitted", AssignerRegularity.AssignerRegularity_Global, 0, 0, AssignerFunctionLocation.BtnFunctionTable, false, null, null, null)));
				root.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Release Active Control", "SwitchOff.DspConnectionPermitted", AssignerRegularity.AssignerRegularity_Global, 0, 0, AssignerFunctionLocation.BtnFunctionTable, false, null, null, null)));
			}
			if (Options.Options.SupportsRedundantDsp)
			{
				root.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Switch T-Engine", "ToggleActiveDsp", AssignerRegularity.AssignerRegularity_Global, 0, 0, AssignerFunctionLocation.BtnFunctionTable, false, null, null, null)));
			}

			return root;
		}
	}
	#endregion

	#region Editor Lists
	/// <summary>
	/// Builds a "Signal Switchers" tree with one child per signal-switcher regular, each holding a
	/// single "Input B" function.
	/// </summary>
	internal class EditorListBookmarkConverter : ContextFactoryBookmarkConverter
	{
		/// <summary>
		/// A new tree is created on every call, and the result is the same for every menu type.
		/// </summary>
		public static MenuListNode CleanAddin(MenuListsManager.EventMenuType parentUri)
		{
			MenuListNode root = PublishAssembly("Signal Switchers");
			foreach (int regular in AssignerRegularity.AssignerRegularity_SignalSwitcher.AllRegulars())
			{
				// The switcher name is used both as the node label and as the item's category
				// argument, for example "Signal Switcher 3".
				string switcherName = "Signal Switcher " + regular;
				MenuListNode switcherNode = PublishAssembly(switcherName);
				switcherNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Input B", "SignalSwitcherInputB", AssignerRegularity.AssignerRegularity_SignalSwitcher, regular, 0, AssignerFunctionLocation.BtnFunctionTable, false, switcherName, null, null)));
				root.AddChild(switcherNode);
			}

			return root;
		}
	}
	#endregion

	/// <summary>
	/// Shared base that supplies the branch factory and a static "None" entry to every converter.
	/// </summary>
	internal abstract class ContextFactoryBookmarkConverter
	{
		protected ContextFactoryBookmarkConverter()
		{
		}

		/// <summary>
		/// A single static "None" item with an empty function name, AssignerRegularity_None and
		/// AssignerFunctionLocation.None. It is created once per process and shared by all users.
		/// </summary>
		public static readonly MenuListNode syncObjectMap = new FunctionMenuListNode(new SoftKeyFunctionMenuItem("None", string.Empty, AssignerRegularity.AssignerRegularity_None,
		                                                                                                         0, 0, AssignerFunctionLocation.None, false, null, null, null));

		/// <summary>
		/// The argument becomes the label of a plain MenuListNode whose second constructor argument
		/// is always empty. Despite the parameter name, every caller here passes a display label.
		/// </summary>
		public static MenuListNode PublishAssembly(string parentUri)
		{
			return new MenuListNode(parentUri, string.Empty);
		}
	}
}

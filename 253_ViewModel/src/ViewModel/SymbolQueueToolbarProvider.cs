/*
 * Builds the "Dynamic Automation" menu tree and caches one per menu type, with the same
 * lock-guarded build-on-miss pattern as the path live provider. UpdateBitmap calls EditOptions
 * only the first time a type is requested. The tree has two children in order: "Global commands",
 * whose contents depend on the menu type, and "Modes", a fixed grid of automation block submenus,
 * each listing mode items. Every item uses Global regularity with index 0, so items differ only in
 * labels and function names.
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
	internal sealed class SymbolQueueToolbarProvider : DomainManagerToolbarProvider
	{
		/// <summary>
		/// Built trees keyed by menu type; entries are only added, and only inside the rootSession
		/// lock.
		/// </summary>
		private readonly Dictionary<MenuListsManager.EventMenuType, MenuListNode> queryCount = new Dictionary<MenuListsManager.EventMenuType, MenuListNode>();
		private readonly object rootSession = new object();

		#region Construction

		public SymbolQueueToolbarProvider()
		{
		}

		#endregion Construction

		#region Public methods

		public MenuListNode UpdateBitmap(MenuListsManager.EventMenuType lockCache)
		{
			MenuListNode result;

			// Holding the lock across EditOptions keeps each type from being built twice; the
			// returned node is the shared cached instance.
			lock(rootSession)
			{
				if(!queryCount.TryGetValue(lockCache, out result))
				{
					result = EditOptions(lockCache);
					queryCount[lockCache] = result;
				}
			}

			return result;
		}

		#endregion Public methods

		#region Private methods

		private MenuListNode EditOptions(MenuListsManager.EventMenuType lockCache)
		{
			// Passed as the trailing argument of the global items and used to start the display
			// text of the mode items.
			const string automationPrefix = "Automation";
			MenuListNode rootNode = UpdateVector("Dynamic Automation");

			MenuListNode global = UpdateVector("Global commands");
			{
				// Enables the Dynamic Automation feature
				var menuItem = new SoftKeyFunctionMenuItem("Auto Enable", "AutomationEnable", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Quickbar, false, automationPrefix);
				global.AddChild(new FunctionMenuListNode(menuItem));
			}
			{ // Enables Autoglide
				var item = new SoftKeyFunctionMenuItem("Autoglide", "AutoglideEnabled", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Quickbar, false, automationPrefix);
				global.AddChild(new FunctionMenuListNode(item));
			}

			// Only EventDestination gets these seven mix and section items, placed between
			// Autoglide and Write on Touch, giving ten global items against three for other types.
			if(lockCache == MenuListsManager.EventMenuType.EventDestination)
			{
				{
					var item = new SoftKeyFunctionMenuItem("New Mix", "AutomationNewMix", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Quickbar, false, automationPrefix);
					global.AddChild(new FunctionMenuListNode(item));
				}
				{
					var item = new SoftKeyFunctionMenuItem("All Replay", "AllReplay", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Quickbar, false, automationPrefix);
					global.AddChild(new FunctionMenuListNode(item));
				}
				{
					var item = new SoftKeyFunctionMenuItem("Store Mix", "StoreMix", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Quickbar, false, automationPrefix);
					global.AddChild(new FunctionMenuListNode(item));
				}
				{
					var item = new SoftKeyFunctionMenuItem("Set Section Start", "SetSectionStart", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Quickbar, false, automationPrefix);
					global.AddChild(new FunctionMenuListNode(item));
				}
				{
					var item = new SoftKeyFunctionMenuItem("Clear Section Start", "ClearSectionStart", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Quickbar, false, automationPrefix);
					global.AddChild(new FunctionMenuListNode(item));
				}
				{
					var item = new SoftKeyFunctionMenuItem("Discard", "Discard", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Quickbar, false, automationPrefix);
					global.AddChild(new FunctionMenuListNode(item));
				}
				{
					var item = new SoftKeyFunctionMenuItem("Revert", "LoadRevertMixPass", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Quickbar, false, automationPrefix);
					global.AddChild(new FunctionMenuListNode(item));
				}
			}

			{
				// Added after the conditional block, so it is the last global item for every menu
				// type.
				var item = new SoftKeyFunctionMenuItem("Write on Touch", "WriteOnTouch", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Quickbar, false, automationPrefix);
				global.AddChild(new FunctionMenuListNode(item));
			}

			rootNode.AddChild(global);

			// Array order fixes submenu order: eight blocks, each with six mode items plus
			// Snap/Rollback, so "Modes" holds 56 items in all.
			IEnumerable<AutoBlock> automationBlocks = new AutoBlock[] { AutoBlock.Input, AutoBlock.Channel, AutoBlock.Output, AutoBlock.Dest,
				AutoBlock.DestPre, AutoBlock.DestPost, AutoBlock.ListenBus, AutoBlock.ListenBusPre };
				IEnumerable<AutomationMode> automationModes = new AutomationMode[] { AutomationMode.Off, AutomationMode.Transmit,
					AutomationMode.Panel, AutomationMode.Replay, AutomationMode.RippleReplay, AutomationMode.RippleReplayAndTransmit };

					MenuListNode automationRoot = UpdateVector("Modes");

					foreach(AutoBlock block in automationBlocks)
					{
						// The description is the visible label, while the function name below uses
						// the enum name itself through string concatenation.
						string blockName = block.ToDescription();
						MenuListNode blockRoot = UpdateVector(blockName);
						string prefix = automationPrefix + ": " + blockName + " ";

						foreach(AutomationMode mode in automationModes)
						{

							// For block Input and mode Replay, the function name is
							// "AutomationModeInput.Replay", and the text is "Automation: " plus
							// the block description, a space and the mode description.
							var item = new SoftKeyFunctionMenuItem(mode.ToDescription(), "AutomationMode" + block + "." + mode.ToString()
								, AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Quickbar, false, null, null, prefix + mode.ToDescription());
							blockRoot.AddChild(new FunctionMenuListNode(item));
						}

						// Snap/Rollback is not in the mode list, so it is added to each block with
						// a literal suffix, e.g. "AutomationModeInput.Snap/Rollback", as that
						// block's last item.
						var snapItem = new SoftKeyFunctionMenuItem("Snap/Rollback", "AutomationMode" + block + ".Snap/Rollback"
							, AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Quickbar, false, null, null, prefix + "Snap/Rollback");
						blockRoot.AddChild(new FunctionMenuListNode(snapItem));

						automationRoot.AddChild(blockRoot);
					}

					rootNode.AddChild(automationRoot);
					return rootNode;
				}

				#endregion Private methods
			}
		}

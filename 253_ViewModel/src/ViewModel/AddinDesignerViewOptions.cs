/*
 * Builds and caches the soft key menu tree for automation functions, one tree per
 * MenuListsManager.EventMenuType. ReduceSelection is the entry point. Under a lock it looks up the
 * cache and, on a miss, calls IncreaseNode to build the tree and stores it. Later calls for the
 * same type return that same node instance. The tree has a global commands branch, whose contents
 * depend on the menu type, and a modes branch with one submenu per automation block.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Scene.SoftKeys;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
	/// <summary>Soft key menu options for automation functions.</summary>
	internal sealed class AddinDesignerViewOptions : XmlFileViewOptions
	{
		#region Private members
		/// <summary>Cache for created nodes to display.</summary>
		private readonly Dictionary<MenuListsManager.EventMenuType, MenuListNode> wrapperCache =
			new Dictionary<MenuListsManager.EventMenuType, MenuListNode>();
		/// <summary>Lock object for thread-safe access to the cache.</summary>
		private readonly object handlerAvailable = new object();
		#endregion
		#region Public constructor

		public AddinDesignerViewOptions()
		{
		}
		#endregion
		#region Public methods

		/// <summary>Get the node list to display in the view.</summary>
		public MenuListNode ReduceSelection(MenuListsManager.EventMenuType nameToken)
		{
			MenuListNode menu;

			// Building happens inside the lock, so two threads asking for the same type at once
			// cannot both build a tree; the second waits and then finds the first one's entry.
			lock (handlerAvailable)
			{
				if (!wrapperCache.TryGetValue(nameToken, out menu))
				{
					menu = IncreaseNode(nameToken);
					// A built tree is stored here once and reused for every later call with this
					// type.
					wrapperCache[nameToken] = menu;
				}
			}

			return menu;
		}
		#endregion
		#region Private methods

		/// <summary>Create the soft key menu list node for automation functions.</summary>
		private MenuListNode IncreaseNode(MenuListsManager.EventMenuType nameToken)
		{
			MenuListNode addinRoot;
			const string automationName = @"Automation";
			MenuListNode settingNode;

			// The root and its global commands child are created first. settingNode is filled with
			// function items and only attached to addinRoot after Write on Touch, so items appear
			// in the order they are added.
			addinRoot = SaveClient(@"Dynamic Automation");
			settingNode = SaveClient(@"Global commands");
			const string dimNames = automationName;
			// Global command items pass the shared automation name in the eighth argument and
			// leave the last one null. The per-block mode items below do the reverse.
			SoftKeyFunctionMenuItem excludeStateCore = new SoftKeyFunctionMenuItem("Auto Enable", "AutomationEnable",
				AssignerRegularity.MasterFunction, 0, 0,
				AssignerFunctionLocation.SoftKey, false,
				dimNames, null, null);
			settingNode.AddChild(new FunctionMenuListNode(excludeStateCore));
			const string validateStateNames = automationName;
			SoftKeyFunctionMenuItem autoglideEnabledItem = new SoftKeyFunctionMenuItem("Autoglide", "AutoglideEnabled",
				AssignerRegularity.MasterFunction, 0, 0,
				AssignerFunctionLocation.SoftKey, false,
				validateStateNames, null, null);
			settingNode.AddChild(new FunctionMenuListNode(autoglideEnabledItem));
			const string triggerEntryNames = automationName;
			// The seven mix pass commands, New Mix through Revert, appear only for the
			// EventDestination menu type. For any other type the global branch holds just Auto
			// Enable, Autoglide and Write on Touch.
			if (nameToken == MenuListsManager.EventMenuType.EventDestination)
			{
				SoftKeyFunctionMenuItem createMixItem = new SoftKeyFunctionMenuItem("New Mix", "AutomationNewMix",
					AssignerRegularity.MasterFunction, 0, 0,
					AssignerFunctionLocation.SoftKey, false,
					triggerEntryNames, null, null);
				settingNode.AddChild(new FunctionMenuListNode(createMixItem));
				const string removeAllNames = automationName;
				SoftKeyFunctionMenuItem resetAllTriggersItem = new SoftKeyFunctionMenuItem("All Replay", "AllReplay",
					AssignerRegularity.MasterFunction, 0, 0,
					AssignerFunctionLocation.SoftKey, false,
					removeAllNames, null, null);
				settingNode.AddChild(new FunctionMenuListNode(resetAllTriggersItem));
				const string currentStateName = automationName;
				SoftKeyFunctionMenuItem saveItem = new SoftKeyFunctionMenuItem("Store Mix", "StoreMix",
					AssignerRegularity.MasterFunction, 0, 0,
					AssignerFunctionLocation.SoftKey, false,
					currentStateName, null, null);
				settingNode.AddChild(new FunctionMenuListNode(saveItem));
				const string includeAliasNames = automationName;
				SoftKeyFunctionMenuItem setMixPassItem = new SoftKeyFunctionMenuItem("Set Section Start", "SetSectionStart",
					AssignerRegularity.MasterFunction, 0, 0,
					AssignerFunctionLocation.SoftKey, false,
					includeAliasNames, null, null);
				settingNode.AddChild(new FunctionMenuListNode(setMixPassItem));
				const string proveNameNames = automationName;
				SoftKeyFunctionMenuItem clearMixPassItem = new SoftKeyFunctionMenuItem("Clear Section Start", "ClearSectionStart",
					AssignerRegularity.MasterFunction, 0, 0,
					AssignerFunctionLocation.SoftKey, false,
					proveNameNames, null, null);
				settingNode.AddChild(new FunctionMenuListNode(clearMixPassItem));
				const string focusNames = automationName;
				SoftKeyFunctionMenuItem revertMixItem = new SoftKeyFunctionMenuItem("Discard", "Discard",
					AssignerRegularity.MasterFunction, 0, 0,
					AssignerFunctionLocation.SoftKey, false,
					focusNames, null, null);
				settingNode.AddChild(new FunctionMenuListNode(revertMixItem));
				const string addinEnableNames = automationName;
				SoftKeyFunctionMenuItem loadRevertItem = new SoftKeyFunctionMenuItem("Revert", "LoadRevertMixPass",
					AssignerRegularity.MasterFunction, 0, 0,
					AssignerFunctionLocation.SoftKey, false,
					addinEnableNames, null, null);
				settingNode.AddChild(new FunctionMenuListNode(loadRevertItem));
			}
			const string applyWriteNames = automationName;
			SoftKeyFunctionMenuItem writeTouchedItem = new SoftKeyFunctionMenuItem("Write on Touch", "WriteOnTouch",
				AssignerRegularity.MasterFunction, 0, 0,
				AssignerFunctionLocation.SoftKey, false,
				applyWriteNames, null, null);
			settingNode.AddChild(new FunctionMenuListNode(writeTouchedItem));
			addinRoot.AddChild(settingNode);
			MenuListNode modeSettings = SaveClient(@"Modes");
			// Eight blocks times six modes give 48 mode items, plus 8 Snap/Rollback items: one
			// submenu of seven entries per block. Array order fixes menu order.
			AutoBlock[] autoBlockTypes = new[]
			{
				AutoBlock.Input, AutoBlock.Dynamics, AutoBlock.Gain, AutoBlock.Trim,
				AutoBlock.Automate, AutoBlock.Filters, AutoBlock.Eq, AutoBlock.Output
			};
			AutomationMode[] modeTypes = new[]
			{
				AutomationMode.Inhibit, AutomationMode.Rehearsal, AutomationMode.Read,
				AutomationMode.Write, AutomationMode.Replay, AutomationMode.Glide
			};
			foreach (AutoBlock blockType in autoBlockTypes)
			{
				string typeName = blockType.ToDescription();
				MenuListNode blockModes = SaveClient(typeName);
				string itemNames = automationName + @": " + typeName + @" ";
				foreach (AutomationMode modeValue in modeTypes)
				{
					// The function name joins the enum member names, so AutoBlock.Eq with
					// AutomationMode.Read gives AutomationModeEq.Read. The last argument joins the
					// descriptions: "Automation: ", the block description, a space, then the mode
					// description.
					SoftKeyFunctionMenuItem loadItem = new SoftKeyFunctionMenuItem(modeValue.ToDescription(),
						@"AutomationMode" + blockType.ToString() + @"." + modeValue.ToString(),
						AssignerRegularity.MasterFunction, 0, 0,
						AssignerFunctionLocation.SoftKey, false,
						null, null, itemNames + modeValue.ToDescription());
					blockModes.AddChild(new FunctionMenuListNode(loadItem));
				}
				// Snap/Rollback is not an AutomationMode value, so it is added after the mode loop
				// with a literal suffix, giving for example AutomationModeEq.Snap/Rollback.
				SoftKeyFunctionMenuItem allItem = new SoftKeyFunctionMenuItem("Snap/Rollback",
					@"AutomationMode" + blockType.ToString() + @".Snap/Rollback",
					AssignerRegularity.MasterFunction, 0, 0,
					AssignerFunctionLocation.SoftKey, false,
					null, null, itemNames + "Snap/Rollback");
				blockModes.AddChild(new FunctionMenuListNode(allItem));
				modeSettings.AddChild(blockModes);
			}
			addinRoot.AddChild(modeSettings);
			return addinRoot;
		}
		#endregion
	}
}

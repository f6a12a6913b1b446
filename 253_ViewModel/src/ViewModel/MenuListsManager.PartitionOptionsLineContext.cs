/*
 * Builds and caches the "Dynamic Automation" menu tree for each event menu type. ConnectAddin
 * looks the type up in a dictionary under a lock and calls DisableDrive only on a miss, so each
 * type's tree is built once and the same node instance is handed to every later caller. The tree
 * has a "Global commands" branch, whose contents depend on whether the type is EventDestination,
 * and a "Modes" branch with one submenu per automation block.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.NetworkTypes.MiscAssignerArgs;


namespace ViewModel
{
	internal sealed class PartitionOptionsLineContext : ConditionServiceLineContext
	{
		/// <summary>
		/// Keyed by event menu type. Entries are added but never removed, so a cached tree lives as
		/// long as this context.
		/// </summary>
		private readonly Dictionary<MenuListsManager.EventMenuType, MenuListNode> lastManager = new Dictionary<MenuListsManager.EventMenuType, MenuListNode>();
		private readonly object childColor = new object();

		public PartitionOptionsLineContext()
		{
		}

		public MenuListNode ConnectAddin(MenuListsManager.EventMenuType captionID)
		{
			MenuListNode result;
			// The build runs while the lock is held, so two threads asking for the same type at
			// once cannot build two trees. It also blocks lookups for other types in the meantime.
			lock (this.childColor)
			{
				if (!this.lastManager.TryGetValue(captionID, out result))
				{
					result = this.DisableDrive(captionID);
					this.lastManager[captionID] = result;
				}
			}
			return result;
		}

		private MenuListNode DisableDrive(MenuListsManager.EventMenuType captionID)
		{
			var options = RegisterTextFile("Dynamic Automation");

			var groupName = "Automation";
			var globalCommands = RegisterTextFile("Global commands");
			
				 // Global items carry the "Automation" group name and no menu-list name, the
				 // reverse of the mode items below.
				 var autoEnable = new SoftKeyFunctionMenuItem("Auto Enable", "AutomationEnable", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Softkey, false, groupName, null, null);
                 globalCommands.AddChild(new FunctionMenuListNode(autoEnable));
			
			
				 var autoGlide = new SoftKeyFunctionMenuItem("Autoglide", "AutoglideEnabled", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Softkey, false, groupName, null, null);
                 globalCommands.AddChild(new FunctionMenuListNode(autoGlide));
			

            // Only EventDestination gets the seven mix and section commands, placed between
            // Autoglide and Write on Touch, so this type gets ten global items while other types
            // get three.
            if (captionID == MenuListsManager.EventMenuType.EventDestination)
            {
	            var newMixSoftKeyFunctionMenuItem = new SoftKeyFunctionMenuItem("New Mix", "AutomationNewMix", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Softkey, false, groupName, null, null);
                    globalCommands.AddChild(new FunctionMenuListNode(newMixSoftKeyFunctionMenuItem));
				

				var allReplaySoftKeyFunctionMenuItem = new SoftKeyFunctionMenuItem("All Replay", "AllReplay", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Softkey, false, groupName, null, null);
                    globalCommands.AddChild(new FunctionMenuListNode(allReplaySoftKeyFunctionMenuItem));
				

				var storeMixSoftKeyFunctionMenuItem = new SoftKeyFunctionMenuItem("Store Mix", "StoreMix", AssignerRegularity.Global, 0, 0,
					AssignerFunctionLocation.Softkey, false, groupName, null, null);
                    globalCommands.AddChild(new FunctionMenuListNode(storeMixSoftKeyFunctionMenuItem));
				

				var setSectionStartSoftKeyFunctionMenuItem = new SoftKeyFunctionMenuItem("Set Section Start", "SetSectionStart", AssignerRegularity.Global, 0,
					0, AssignerFunctionLocation.Softkey, false, groupName, null, null);
                    globalCommands.AddChild(new FunctionMenuListNode(setSectionStartSoftKeyFunctionMenuItem));
				

				var clearSectionStartSoftKeyFunctionMenuItem = new SoftKeyFunctionMenuItem("Clear Section Start", "ClearSectionStart", AssignerRegularity.Global,
					0, 0, AssignerFunctionLocation.Softkey, false, groupName, null, null);
                    globalCommands.AddChild(new FunctionMenuListNode(clearSectionStartSoftKeyFunctionMenuItem));
				

				var discardMixSoftKeyFunctionMenuItem = new SoftKeyFunctionMenuItem("Discard", "Discard", AssignerRegularity.Global, 0, 0,
					AssignerFunctionLocation.Softkey, false, groupName, null, null);
                    globalCommands.AddChild(new FunctionMenuListNode(discardMixSoftKeyFunctionMenuItem));
				

				var loadMixSoftkey = new SoftKeyFunctionMenuItem("Revert", "LoadRevertMixPass", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Softkey,
					false, groupName, null, null);
                    globalCommands.AddChild(new FunctionMenuListNode(loadMixSoftkey));
				
            }
			
				 // This item is added for every type, so it is always the last global command.
				 var writeOnTouch = new SoftKeyFunctionMenuItem("Write on Touch", "WriteOnTouch", AssignerRegularity.Global, 0, 0,
					AssignerFunctionLocation.Softkey, false, groupName, null, null);
                    globalCommands.AddChild(new FunctionMenuListNode(writeOnTouch));
			
			options.AddChild(globalCommands);

			var modes = RegisterTextFile("Modes");
			foreach (
				 var autoItem in new[]
					 {
						 AutoBlock.SourceSelectLeft,
						 AutoBlock.SourceSelectRight,
						 AutoBlock.Gain,
						 AutoBlock.Gate,
						 AutoBlock.Compressor,
						 AutoBlock.Eq,
						 AutoBlock.Filter,
						 AutoBlock.Direct
					 })
			{
				// Captions use the description text, while the function IDs below use the enum
				// names.
				var autoItemText = autoItem.ToDescription();
				var modeMenu = RegisterTextFile(autoItemText);

				// This is the prefix for each item's menu-list name: "Automation: " plus the block
				// description plus a space.
				var baseID = groupName + ": " + autoItemText + " ";
				foreach (var state in new[] { AutomationMode.Off, AutomationMode.Write, AutomationMode.Auto, AutomationMode.Primed, AutomationMode.Generate, AutomationMode.Play })
				{
					// The ID joins enum names, so AutoBlock.Gain with AutomationMode.Write gives
					// "AutomationModeGain.Write". The menu-list name is the prefix followed by the
					// state's description.
					SoftKeyFunctionMenuItem softKeyFunctionMenuItem = new SoftKeyFunctionMenuItem(state.ToDescription(),
						"AutomationMode" + autoItem + "." + state, 
						AssignerRegularity.Global,
						0,
						0,
						AssignerFunctionLocation.Softkey, false, null, null, baseID + state.ToDescription());
					modeMenu.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem));
				}
				// Snap/Rollback is not an AutomationMode value, so it is added by hand as the
				// seventh item after the six states. This gives each of the eight block submenus
				// seven items.
				SoftKeyFunctionMenuItem softKeyFunctionMenuItem2 = new SoftKeyFunctionMenuItem(
					"Snap/Rollback",
					"AutomationMode" + autoItem + ".Snap/Rollback", 
					AssignerRegularity.Global,
					0,
					0,
					AssignerFunctionLocation.Softkey,
					false, null, null, baseID + "Snap/Rollback");
				modeMenu.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem2));

				modes.AddChild(modeMenu);
			}
			options.AddChild(modes);
			return options;
		}
	}
}

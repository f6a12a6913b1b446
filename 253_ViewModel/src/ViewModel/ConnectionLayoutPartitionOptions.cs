/*
 * Builds, for each event menu type, a "Dynamic Automation" menu tree and caches it using the same
 * lock-and-dictionary pattern: DisposeConfig returns the cached tree and calls FreeReference only
 * on the first request for a type. The tree has two groups. "Global commands" holds flat soft-key
 * items. "Modes" holds one node per automation block, each listing the automation modes plus a
 * Snap/Rollback item. Only the EventDestination type adds seven extra global commands.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
	internal sealed class ConnectionLayoutPartitionOptions : FileAttributePartitionOptions
	{
		/// <summary>
		/// Holds one tree per menu type. Cached trees are shared instances returned to every
		/// caller.
		/// </summary>
		private readonly Dictionary<MenuListsManager.EventMenuType, MenuListNode> logCache = new Dictionary<MenuListsManager.EventMenuType, MenuListNode>();
		private readonly object currentCaption = new object();

		public ConnectionLayoutPartitionOptions ()
		{
		}

		/// <summary>
		/// The build runs inside the lock, so concurrent first requests for a type still produce
		/// one tree.
		/// </summary>
		public MenuListNode DisposeConfig (MenuListsManager.EventMenuType activeSession)
		{
			MenuListNode node;
			lock (currentCaption)
			{
				if (!logCache.TryGetValue(activeSession, out node))
				{
					node = FreeReference(activeSession);
					logCache[activeSession] = node;
				}
			}

			return node;
		}

		private MenuListNode FreeReference (MenuListsManager.EventMenuType activeSession)
		{
			var result = DisposeAssembly("Dynamic Automation");
			// The global items pass this as their eighth argument, while the mode items pass null
			// there and put a full per-item caption in the last argument instead.
			var automationCaption = "Automation";
			var globalCommands = DisposeAssembly("Global commands");
			var autoEnable = new SoftKeyFunctionMenuItem("Auto Enable", "AutomationEnable", AssignerRegularity.Generic, 0, 0, AssignerFunctionLocation.Color, false, automationCaption); 
			globalCommands.AddChild(new FunctionMenuListNode(autoEnable));
			var autoGlide = new SoftKeyFunctionMenuItem("Autoglide", "AutoglideEnabled", AssignerRegularity.Generic, 0, 0, AssignerFunctionLocation.Color, false, automationCaption); 
			globalCommands.AddChild(new FunctionMenuListNode(autoGlide));

			// These seven commands sit between Autoglide and Write on Touch, so Write on Touch is
			// always the last global command whichever type is built.
			if (activeSession == MenuListsManager.EventMenuType.EventDestination)
			{
				var autoNewMix = new SoftKeyFunctionMenuItem("New Mix", "AutomationNewMix", AssignerRegularity.Generic, 0, 0, AssignerFunctionLocation.Color, false, automationCaption);
				globalCommands.AddChild(new FunctionMenuListNode(autoNewMix));
				var autoAllReplay = new SoftKeyFunctionMenuItem("All Replay", "AllReplay", AssignerRegularity.Generic, 0, 0, AssignerFunctionLocation.Color, false, automationCaption);
				globalCommands.AddChild(new FunctionMenuListNode(autoAllReplay));
				var autoStoreMix = new SoftKeyFunctionMenuItem("Store Mix", "StoreMix", AssignerRegularity.Generic, 0, 0, AssignerFunctionLocation.Color, false, automationCaption);
				globalCommands.AddChild(new FunctionMenuListNode(autoStoreMix));
				var autoSetSectionStart = new SoftKeyFunctionMenuItem("Set Section Start", "SetSectionStart", AssignerRegularity.Generic, 0, 0, AssignerFunctionLocation.Color, false, automationCaption); 
				globalCommands.AddChild(new FunctionMenuListNode(autoSetSectionStart));
				var autoClearSectionStart = new SoftKeyFunctionMenuItem("Clear Section Start", "ClearSectionStart", AssignerRegularity.Generic, 0, 0, AssignerFunctionLocation.Color, false, automationCaption); 
				globalCommands.AddChild(new FunctionMenuListNode(autoClearSectionStart));
				var autoDiscard = new SoftKeyFunctionMenuItem("Discard", "Discard", AssignerRegularity.Generic, 0, 0, AssignerFunctionLocation.Color, false, automationCaption); 
				globalCommands.AddChild(new FunctionMenuListNode(autoDiscard));
				var autoRevert = new SoftKeyFunctionMenuItem("Revert", "LoadRevertMixPass", AssignerRegularity.Generic, 0, 0, AssignerFunctionLocation.Color, false, automationCaption);
				globalCommands.AddChild(new FunctionMenuListNode(autoRevert));
			}

			var writeOnTouch = new SoftKeyFunctionMenuItem("Write on Touch", "WriteOnTouch", AssignerRegularity.Generic, 0, 0, AssignerFunctionLocation.Color, false, automationCaption); 
			globalCommands.AddChild(new FunctionMenuListNode(writeOnTouch));
			result.AddChild(globalCommands);

			var modes = DisposeAssembly("Modes");

			// Each block listed here becomes one node under "Modes" holding seven items: the six
			// modes plus Snap/Rollback.
			AutoBlock[] autoBlocks = { 
				AutoBlock.Fader, 
				AutoBlock.Source, 
				AutoBlock.Mix, 
				AutoBlock.Delay,
				AutoBlock.Compressor,
				AutoBlock.Gate,
				AutoBlock.Expander,
				AutoBlock.Limiter,
			};

			var modeTypes = new[]
			{
				AutomationMode.Normal,
				AutomationMode.RoboTrim,
				AutomationMode.Join,
				AutomationMode.Tie,
				AutomationMode.SmoothJoin,
				AutomationMode.SmoothTie,
			};

			foreach (var block in autoBlocks)
			{
				// The display text comes from ToDescription, but the function string concatenates
				// the enum values themselves. Fader with RoboTrim therefore yields the function
				// "AutomationModeFader.RoboTrim".
				var blockName = block.ToDescription();
				var blockNode = DisposeAssembly(blockName);
				// The trailing space joins the mode text, giving captions of the form "Automation:
				// <block description> <mode description>".
				var blockCaption = automationCaption + ": " + blockName + " ";

				foreach (var mode in modeTypes)
				{
					var modeItem = new SoftKeyFunctionMenuItem(mode.ToDescription(), "AutomationMode" + block + "." + mode, AssignerRegularity.Generic, 0, 0, AssignerFunctionLocation.Color, false, null, null, blockCaption + mode.ToDescription());
					blockNode.AddChild(new FunctionMenuListNode(modeItem));
				}

				// Snap/Rollback is not in the modes list, so it is added separately with a literal
				// suffix and always comes last in each block.
				var snapRollback = new SoftKeyFunctionMenuItem("Snap/Rollback", "AutomationMode" + block + ".Snap/Rollback", AssignerRegularity.Generic, 0, 0, AssignerFunctionLocation.Color, false, null, null, blockCaption + "Snap/Rollback");
				blockNode.AddChild(new FunctionMenuListNode(snapRollback));
				modes.AddChild(blockNode);
			}

			result.AddChild(modes);

			return result;
		}
	}
}

/*
 * Builds the "Rehearse Mode" menu of recorder rehearse functions, choosing its sections by two
 * option flags; both sections can appear together, and with neither flag set the root has no
 * children.
 */
using System;
using System.Globalization;
using System.Linq;
using PRIRORA.NetworkTypes;
using Options;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;
using MenuFunctionMenuItem = PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem;

namespace ViewModel
{
	internal sealed class SymbolContextReferenceToken : ConditionEditorReferenceToken
	{
		private const int RecorderSlotCount = 8;
		private const AssignerRegularity RecorderRegularity = AssignerRegularity.MiscRecorderFunction;
		private const AssignerFunctionLocation RecorderFunctionLocation = AssignerFunctionLocation.MuteButton;
		private const string RecorderSlotRehearseFunction = "RecorderSlotRehearseEngaged";

		public SymbolContextReferenceToken()
		{
		}

		public static MenuListNode PublishControl()
		{
			var root = SaveIcon("Rehearse Mode");
			if (Options.Options.HasPerRecorderRehearseMode)
			{
				root.AddChild(new FunctionMenuListNode(new MenuFunctionMenuItem("Global",
					"PressHold.GlobalRehearseMode", AssignerRegularity.MiscRecorderFunction, 0, 0,
					AssignerFunctionLocation.MuteButton, false)));
				// Global is followed by slot items 1 to 8, each made by CreateRecorderSlotItem.
				foreach (var node in Enumerable.Range(1, 8).Select(CreateRecorderSlotItem))
				{
					root.AddChild(new FunctionMenuListNode(node));
				}
			}

			if (Options.Options.HasGlobalRecordReturnInSwitching)
			{
				root.AddChild(new FunctionMenuListNode(new MenuFunctionMenuItem("Global Reh Enabled",
					"PressHold.RehearseMode", AssignerRegularity.MiscRecorderFunction, 0, 0,
					AssignerFunctionLocation.MuteButton, false)));
				// Four group items follow; for num 3 the label is "Reh Group 3 Enabled" and the
				// function is "PressHold.RehearseGroup3".
				for (var num = 1; num <= 4; num++)
				{
					root.AddChild(new FunctionMenuListNode(new MenuFunctionMenuItem($"Reh Group {num} Enabled",
						$"PressHold.RehearseGroup{num}", AssignerRegularity.MiscRecorderFunction, 0, 0,
						AssignerFunctionLocation.MuteButton, false)));
				}
			}

			return root;
		}

		/// <summary>
		/// Slot 3 yields the label "3" and RecorderSlotRehearseFunction with function index 3, so
		/// slots differ only by label and index.
		/// </summary>
		private static MenuFunctionMenuItem CreateRecorderSlotItem(int slot)
			=> CreateMenuItem(slot.ToString(CultureInfo.InvariantCulture), RecorderSlotRehearseFunction, slot);

		/// <summary>
		/// Every item uses the recorder regularity, 0 where path items pass a path number, the mute
		/// button location and false; only the label, function and index vary.
		/// </summary>
		private static MenuFunctionMenuItem CreateMenuItem(string label, string function, int functionIndex = 0)
			=> new MenuFunctionMenuItem(label, function, AssignerRegularity.MiscRecorderFunction,
				0, functionIndex, AssignerFunctionLocation.MuteButton, false);
	}
}

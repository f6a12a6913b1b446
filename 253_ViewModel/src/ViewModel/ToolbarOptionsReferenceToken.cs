/*
 * Builds the "Dynamic Automation" menu tree with two branches: a flat list of global automation
 * commands and a Modes branch holding one sub-branch per automation block. Increase creates a new
 * tree on every call and keeps no state between calls.
 */
using System.Diagnostics.CodeAnalysis;
using PRIRORA.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;

namespace ViewModel
{
    internal sealed class ToolbarOptionsReferenceToken : ConditionEditorReferenceToken
    {
        public ToolbarOptionsReferenceToken()
        {
        }

        internal MenuListNode Increase()
        {
            var node = SaveIcon("Dynamic Automation");
            #region Global Commands

            // The global items target all regulars and are added unconditionally, so this branch
            // does not vary with console options.
            var node1 = SaveIcon("Global commands");
            node1.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Auto Enable",
                "PressHold.AutomationEnable", AssignerRegularity.AllRegulars)));
            node1.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("New Mix",
                "PressHold.AutomationNewMix", AssignerRegularity.AllRegulars)));
            node1.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Autoglide",
            "AutoglideEnabled", AssignerRegularity.AllRegulars)));
            node1.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("All Replay",
                "AllReplay", AssignerRegularity.AllRegulars)));
            // Unlike the items around them, the two store-mix entries use the longer constructor
            // form, with zeros and the automation-functions location.
            node1.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Store Mix", "StoreMixSwitch",
                AssignerRegularity.AllRegulars, 0, 0, AssignerFunctionLocation.AutomationFunctions)));
            node1.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Store Mix As", "MixPassStoreAs",
                AssignerRegularity.AllRegulars, 0, 0, AssignerFunctionLocation.AutomationFunctions)));
            node1.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Set Section Start",
                "SetSectionStart", AssignerRegularity.AllRegulars)));
            node1.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Clear Section Start",
                "ClearSectionStart", AssignerRegularity.AllRegulars)));
            node1.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Write on Touch", "WriteOnTouch",
                AssignerRegularity.AllRegulars)));

            node.AddChild(node1);

            #endregion

            #region Modes

            var node2 = SaveIcon("Modes");
            // Eight blocks times six modes, plus one Snap/Rollback item per block, gives 56 mode
            // items spread over eight sub-branches.
            var automationBlocks = new[]
                {AutoBlock.InputMapping1, AutoBlock.InputMapping2, AutoBlock.OutputMapping1, AutoBlock.OutputMapping2, AutoBlock.DspMapping, AutoBlock.SoundMedia, AutoBlock.Custom1,AutoBlock.Custom2};
            var modeNames = new[]
            {
                AutomationMode.Completed, AutomationMode.Pass, AutomationMode.Glide, AutomationMode.Free,
                AutomationMode.Auto, AutomationMode.Manual
            };
            foreach (var targetBlock in automationBlocks)
            {
                // The description becomes the sub-branch title and also the last constructor
                // argument of each item in it, while the command strings below use the enum member
                // names.
                var blockName = targetBlock.ToDescription();
                var parentNode = SaveIcon(blockName);
                var currentBlockName = blockName;
                foreach (var targetMode in modeNames)
                {
                    // String concatenation uses the enum names, so DspMapping with Glide yields
                    // the command AutomationModeDspMapping.Glide. The label, by contrast, comes
                    // from the mode description.
                    var swift = new SoftKeyFunctionMenuItem(targetMode.ToDescription(),
                        "AutomationMode" + targetBlock + '.' + targetMode, AssignerRegularity.AllRegulars, 0, 0,
                        AssignerFunctionLocation.OpenParamControl, false, currentBlockName);
                    parentNode.AddChild(new FunctionMenuListNode(swift));
                }

                // Snap/Rollback is not among modeNames, so it is appended separately with the same
                // command pattern, always after the six modes. For example, it gives
                // AutomationModeCustom1.Snap/Rollback.
                var grayGreenItem = new SoftKeyFunctionMenuItem("Snap/Rollback",
                    "AutomationMode" + targetBlock + '.' + "Snap/Rollback", AssignerRegularity.AllRegulars, 0, 0,
                    AssignerFunctionLocation.OpenParamControl, false, currentBlockName);
                parentNode.AddChild(new FunctionMenuListNode(grayGreenItem));
                node2.AddChild(parentNode);
            }

            node.AddChild(node2);

            #endregion
			return node;
		}
	}
}

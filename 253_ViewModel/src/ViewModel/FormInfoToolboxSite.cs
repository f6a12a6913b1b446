/*
 * Builds a fixed "Dynamic Automation" menu tree of soft-key functions. It has two children:
 * "Global commands" with nine items, and "Modes" with one node per automation block. Each block
 * node holds one item per automation mode plus a final "Snap/Rollback" item, so eight blocks times
 * seven items gives 56 entries. DisconnectStub builds a new tree on every call and keeps nothing,
 * so two calls return two separate trees.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
	/// <summary>
	/// Has no fields; its only member besides the empty constructor is DisconnectStub.
	/// </summary>
	internal sealed class FormInfoToolboxSite : DeviceTableToolboxSite
	{
        public FormInfoToolboxSite()
        {
        }

        /// <summary>
        /// Disconnect stub.
        /// </summary>
        /// <returns>The root node.</returns>
        internal MenuListNode DisconnectStub()
        {
            //Dynamic Automation
            MenuListNode root = ToggleDomain("Dynamic Automation");

            //Dynamic Automation/Global commands
            MenuListNode global = ToggleDomain("Global commands");
            // Every global item uses MethodTriggeredMomentary, zero for both int arguments, false
            // and a null final argument; only the label, command string and location differ.
            global.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Auto Enable", "PressHold.AutomationEnable",
                AssignerRegularity.MethodTriggeredMomentary, 0, 0, AssignerFunctionLocation.Context, false, null)));
            global.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("New Mix", "PressHold.AutomationNewMix",
                AssignerRegularity.MethodTriggeredMomentary, 0, 0, AssignerFunctionLocation.Context, false, null)));

            global.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Autoglide", "AutoglideEnabled",
                AssignerRegularity.MethodTriggeredMomentary, 0, 0, AssignerFunctionLocation.Context, false, null)));
            global.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("All Replay", "AllReplay",
                AssignerRegularity.MethodTriggeredMomentary, 0, 0, AssignerFunctionLocation.Context, false, null)));

            // The two store commands use AssignerFunctionLocation.Here, while every other item in
            // this tree uses Context.
            global.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Store Mix", "StoreMixSwitch",
                AssignerRegularity.MethodTriggeredMomentary, 0, 0, AssignerFunctionLocation.Here, false, null)));
            global.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Store Mix As", "MixPassStoreAs",
                AssignerRegularity.MethodTriggeredMomentary, 0, 0, AssignerFunctionLocation.Here, false, null)));

            global.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Set Section Start", "SetSectionStart",
                AssignerRegularity.MethodTriggeredMomentary, 0, 0, AssignerFunctionLocation.Context, false, null)));
            global.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Clear Section Start", "ClearSectionStart",
                AssignerRegularity.MethodTriggeredMomentary, 0, 0, AssignerFunctionLocation.Context, false, null)));

            global.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Write on Touch", "WriteOnTouch",
                AssignerRegularity.MethodTriggeredMomentary, 0, 0, AssignerFunctionLocation.Context, false, null)));
            // The global node is attached only after all nine items are added, and before the
            // modes node.
            root.AddChild(global);

            //Dynamic Automation/Modes
            MenuListNode modes = ToggleDomain("Modes");
            // The order of this array sets the order of the block nodes under "Modes".
            AutoBlock[] values1 = new AutoBlock[] {
                AutoBlock.MIX,
                AutoBlock.MASTER,
                AutoBlock.INPUT,
                AutoBlock.EQ_DYN,
                AutoBlock.OUTPUT,
                AutoBlock.CUE,
                AutoBlock.ATEM_PICTURE,
                AutoBlock.ATEM_MIX_EFFECT
            };
            // The order of this array sets the order of the mode items within each block;
            // "Snap/Rollback" always comes after them.
            AutomationMode[] values2 = new AutomationMode[] {
                AutomationMode.Off,
                AutomationMode.Trim,
                AutomationMode.TrimWrite,
                AutomationMode.Join,
                AutomationMode.Write,
                AutomationMode.WriteOff
            };
            foreach (AutoBlock block in values1)
            {
                // ToDescription supplies the display text for both the node title and the prefix
                // argument, while the command string uses the enum's ToString name instead.
                string parent = block.ToDescription();
                MenuListNode blockNode = ToggleDomain(parent);
                string blockPrefix = parent;
                foreach (AutomationMode mode in values2)
                {
                    // For block MIX and mode Trim, the command becomes "AutomationModeMIX.Trim",
                    // labelled with Trim's description and carrying the block's description as its
                    // final argument.
                    SoftKeyFunctionMenuItem item = new SoftKeyFunctionMenuItem(
                        mode.ToDescription(),
                        "AutomationMode" + block.ToString() + "." + mode.ToString(),
                        AssignerRegularity.MethodTriggeredMomentary,
                        0,
                        0,
                        AssignerFunctionLocation.Context,
                        false,
                        blockPrefix
                    );
                    blockNode.AddChild(new FunctionMenuListNode(item));
                }
                // For block MIX, this command is "AutomationModeMIX.Snap/Rollback", which uses the
                // same prefix scheme as the mode items.
                SoftKeyFunctionMenuItem snap = new SoftKeyFunctionMenuItem(
                    "Snap/Rollback",
                    "AutomationMode" + block.ToString()
                             + ".Snap/Rollback",
                    AssignerRegularity.MethodTriggeredMomentary,
                    0,
                    0,
                    AssignerFunctionLocation.Context,
                    false,
                    blockPrefix
                );
                blockNode.AddChild(new FunctionMenuListNode(snap));
                // Each block node is attached only after its seven items are in place.
                modes.AddChild(blockNode);
            }
            root.AddChild(modes);
            return root;
        }
    }
}

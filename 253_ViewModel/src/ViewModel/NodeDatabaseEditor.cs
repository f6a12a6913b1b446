namespace ViewModel
{
    using PRIRORA.UIFramework;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.MiscAssignerArgs;

    using PRIRORA.UtilsLib;

    internal sealed class NodeDatabaseEditor : PathSettingsDatabaseEditor
    {
        public NodeDatabaseEditor()
            : base() { }

        /// <summary>
        /// Builds a fresh tree on every call and caches nothing, so each call returns new node
        /// instances.
        /// </summary>
        internal MenuListNode ResolveLine()
        {
            var root = IncreaseAssembly("Dynamic Automation");

            // Global commands
            {
                var branch = IncreaseAssembly("Global commands");                

                var softKeyFunctionMenuItem1 = new SoftKeyFunctionMenuItem("Auto Enable", "PressHold.AutomationEnable", AssignerRegularity.AUTOMATION, 0, 0, AssignerFunctionLocation.Tools) { };
                branch.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem1));
                
                var softKeyFunctionMenuItem2 = new SoftKeyFunctionMenuItem("New Mix", "PressHold.AutomationNewMix", AssignerRegularity.AUTOMATION, 0, 0, AssignerFunctionLocation.Tools) { };
                branch.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem2));
                
                var softKeyFunctionMenuItem3 = new SoftKeyFunctionMenuItem("Autoglide", "AutoglideEnabled", AssignerRegularity.AUTOMATION, 0, 0, AssignerFunctionLocation.Tools) {};                
                branch.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem3));

                var softKeyFunctionMenuItem4 = new SoftKeyFunctionMenuItem("All Replay", "AllReplay", AssignerRegularity.AUTOMATION, 0, 0, AssignerFunctionLocation.Tools) {};
                branch.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem4));

                // Store Mix and Store Mix As are placed in the Automation location, unlike the
                // other global commands, which go under Tools.
                var softKeyFunctionMenuItem5 = new SoftKeyFunctionMenuItem("Store Mix", "StoreMixSwitch", AssignerRegularity.AUTOMATION, 0, 0, AssignerFunctionLocation.Automation) {};
                branch.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem5));

                var softKeyFunctionMenuItem6 = new SoftKeyFunctionMenuItem("Store Mix As", "MixPassStoreAs", AssignerRegularity.AUTOMATION, 0, 0, AssignerFunctionLocation.Automation) {};
                branch.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem6));

                var softKeyFunctionMenuItem7 = new SoftKeyFunctionMenuItem("Set Section Start", "SetSectionStart", AssignerRegularity.AUTOMATION, 0, 0, AssignerFunctionLocation.Tools) {};
                branch.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem7));

                var softKeyFunctionMenuItem8 = new SoftKeyFunctionMenuItem("Clear Section Start", "ClearSectionStart", AssignerRegularity.AUTOMATION, 0, 0, AssignerFunctionLocation.Tools) {};
                branch.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem8));

                var softKeyFunctionMenuItem9 = new SoftKeyFunctionMenuItem("Write on Touch", "WriteOnTouch", AssignerRegularity.AUTOMATION, 0, 0, AssignerFunctionLocation.Tools) {};
                branch.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem9));

                root.AddChild(branch);
            }

            // Modes
            {
                var branch = IncreaseAssembly("Modes");
                // Every block gets the same set of modes plus a trailing Snap/Rollback item,
                // giving 8 × 7 = 56 items under Modes.
                var blocks = new[] { AutoBlock.VCA, AutoBlock.AUX, AutoBlock.FADERTB, AutoBlock.GAIN, AutoBlock.MASTER, AutoBlock.MUTE, AutoBlock.PAN, AutoBlock.STEM };
                var modes = new[] { AutomationMode.TO, AutomationMode.TP, AutomationMode.R, AutomationMode.W, AutomationMode.GL, AutomationMode.OFF };
                foreach (var it in blocks)
                {
                    var blockDescription = EnumExtensions.ToDescription(it);
                    var subBranch = IncreaseAssembly(blockDescription);
                    // The block description doubles as the OutputID, so all items in one block's
                    // submenu share that ID.
                    var id = blockDescription;

                    foreach (var subIt in modes)
                    {
                        // The function name joins the enum names, not their descriptions, e.g.
                        // "AutomationModeVCA.TO", while the menu label uses the description.
                        var input = new SoftKeyFunctionMenuItem(subIt.ToDescription(), "AutomationMode" + it + "." + subIt, AssignerRegularity.AUTOMATION, 0, 0, AssignerFunctionLocation.Tools) { OutputID = id };
                        subBranch.AddChild(new FunctionMenuListNode(input));
                    }

                    var softKeyFunctionMenuItem = new SoftKeyFunctionMenuItem("Snap/Rollback", "AutomationMode" + it + ".Snap/Rollback", AssignerRegularity.AUTOMATION, 0, 0, AssignerFunctionLocation.Tools) { OutputID = id };
                    subBranch.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem));

                    branch.AddChild(subBranch);
                }

                root.AddChild(branch);
            }

            return root;
        }
    }
}

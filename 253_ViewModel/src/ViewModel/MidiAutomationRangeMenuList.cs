/*
 * Builds the "Dynamic Automation" menu with two branches. "Global commands" holds nine per-console
 * automation items. "Modes" holds one submenu per automation block, and each submenu lists six
 * modes plus a combined Snap/Rollback item. Every item uses AssignerRegularity.PerConsole, 0 for
 * both indices and a trailing false argument, and the labels of the block submenus and mode items
 * come from EnumExtensions.ToDescription.
 */
namespace ViewModel
{
    using PRIRORA.UIFramework;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.MiscAssignerArgs;

    using PRIRORA.UtilsLib;

    internal sealed class MidiAutomationRangeMenuList : PathSettingsDatabaseEditor
    {
        public MidiAutomationRangeMenuList()
            : base() { }

        internal MenuListNode GetMidiAutomationRangeBranch()
        {
            var root = IncreaseAssembly("Dynamic Automation");

            // Global commands
            {
                // Items appear in the menu in the order they are added here.
                var branch = IncreaseAssembly("Global commands");                

                var softKeyFunctionMenuItem1 = new SoftKeyFunctionMenuItem("Auto Enable", "PressHold.AutomationEnable", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer, false) { };
                branch.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem1));
                
                var softKeyFunctionMenuItem2 = new SoftKeyFunctionMenuItem("New Mix", "PressHold.AutomationNewMix", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer, false) { };
                branch.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem2));
                
                var softKeyFunctionMenuItem3 = new SoftKeyFunctionMenuItem("Autoglide", "AutoglideEnabled", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer, false) {};                
                branch.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem3));

                var softKeyFunctionMenuItem4 = new SoftKeyFunctionMenuItem("All Replay", "AllReplay", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer, false) {};
                branch.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem4));

                // Store Mix and Store Mix As are the only items in this method placed at
                // AssignerFunctionLocation.AutomationMenu; every other item uses AudioServer.
                var softKeyFunctionMenuItem5 = new SoftKeyFunctionMenuItem("Store Mix", "StoreMixSwitch", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AutomationMenu, false) {};
                branch.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem5));

                var softKeyFunctionMenuItem6 = new SoftKeyFunctionMenuItem("Store Mix As", "MixPassStoreAs", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AutomationMenu, false) {};
                branch.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem6));

                var softKeyFunctionMenuItem7 = new SoftKeyFunctionMenuItem("Set Section Start", "SetSectionStart", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer, false) {};
                branch.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem7));

                var softKeyFunctionMenuItem8 = new SoftKeyFunctionMenuItem("Clear Section Start", "ClearSectionStart", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer, false) {};
                branch.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem8));

                var softKeyFunctionMenuItem9 = new SoftKeyFunctionMenuItem("Write on Touch", "WriteOnTouch", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer, false) {};
                branch.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem9));

                root.AddChild(branch);
            }

            // Modes
            {
                var branch = IncreaseAssembly("Modes");
                // Eight blocks times seven items gives 56 mode items, spread over eight submenus.
                var blocks = new[] { AutoBlock.VCA, AutoBlock.Aux, AutoBlock.Fader, AutoBlock.Input, AutoBlock.Master, AutoBlock.Mute, AutoBlock.Pan, AutoBlock.Bus };
                var modes = new[] { AutomationMode.Rollback, AutomationMode.SectionFill, AutomationMode.MixEnd, AutomationMode.Snap, AutomationMode.MixFill, AutomationMode.Safe };
                foreach (var it in blocks)
                {
                    var blockDescription = EnumExtensions.ToDescription(it);
                    var subBranch = IncreaseAssembly(blockDescription);
                    // The block description is also set as ContextDisplay on every item in this
                    // submenu, alongside each item's own mode label.
                    var id = blockDescription;

                    foreach (var subIt in modes)
                    {
                        // The function name joins the block and mode enum names, e.g.
                        // AutoBlock.VCA with AutomationMode.Snap gives "AutomationModeVCA.Snap",
                        // while the label is the mode's description. ToDescription is called here
                        // in extension form and above in static form; both calls go to the same
                        // method.
                        var input = new SoftKeyFunctionMenuItem(subIt.ToDescription(), "AutomationMode" + it + "." + subIt, AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer, false) { ContextDisplay = id };
                        subBranch.AddChild(new FunctionMenuListNode(input));
                    }

                    // Snap/Rollback is not in the modes array, so it is added after the loop with
                    // the function name built by hand, e.g. "AutomationModeVCA.Snap/Rollback" for
                    // the VCA block.
                    var softKeyFunctionMenuItem = new SoftKeyFunctionMenuItem("Snap/Rollback", "AutomationMode" + it + ".Snap/Rollback", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer, false) { ContextDisplay = id };
                    subBranch.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem));

                    branch.AddChild(subBranch);
                }

                root.AddChild(branch);
            }

            return root;
        }
    }
}

/*
 * Builds a new Dynamic Automation menu tree on each call to ResolveMenuItem and keeps nothing
 * between calls. The Global commands branch holds eight fixed MasterOnly items. The Modes branch
 * holds one branch per block in autoBlocks, each listing one item per mode in autoModes plus a
 * Snap/Rollback item, so eight blocks with seven items each give fifty-six leaves.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;
using ViewModel.AssignerUIUtils;
using ViewModel.Properties;

namespace ViewModel {
    internal sealed class PluginTreeBookmarkConverter : ContextFactoryBookmarkConverter {
        public PluginTreeBookmarkConverter() {
        }
        internal MenuListNode ResolveMenuItem() {
            var dku = PublishAssembly("Dynamic Automation");
            var global = PublishAssembly("Global commands");
            // The global commands pass null as the eighth argument, unlike the per-module mode
            // items below, which pass the module label.
            var m = new SoftKeyFunctionMenuItem(
                "Auto Enable", "PressHold.AutomationEnable",
                AssignerRegularity.MasterOnly, 0, 0, AssignerFunctionLocation.Bank,
                false, null, null, null
            );
            global.AddChild(new FunctionMenuListNode(m));
            var newMix = new SoftKeyFunctionMenuItem(
                "New Mix", "PressHold.AutomationNewMix",
                AssignerRegularity.MasterOnly, 0, 0, AssignerFunctionLocation.Bank,
                false, null, null, null
            );
            global.AddChild(new FunctionMenuListNode(newMix));
            var autoglide = new SoftKeyFunctionMenuItem(
                "Autoglide", "AutoglideEnabled",
                AssignerRegularity.MasterOnly, 0, 0, AssignerFunctionLocation.Bank,
                false, null, null, null
            );
            global.AddChild(new FunctionMenuListNode(autoglide));
            var allPass = new SoftKeyFunctionMenuItem(
                "All Replay", "AllReplay",
                AssignerRegularity.MasterOnly, 0, 0, AssignerFunctionLocation.Bank,
                false, null, null, null
            );
            global.AddChild(new FunctionMenuListNode(allPass));
            // Store Mix and the Store Mix As item that follows use MasterAssignRow, while every
            // other global command here uses Bank.
            var storeMix = new SoftKeyFunctionMenuItem(
                "Store Mix", "StoreMixSwitch",
                AssignerRegularity.MasterOnly, 0, 0, AssignerFunctionLocation.MasterAssignRow,
                false, null, null, null
            );
            global.AddChild(new FunctionMenuListNode(storeMix));
            var storeAs = new SoftKeyFunctionMenuItem(
                "Store Mix As", "MixPassStoreAs",
                AssignerRegularity.MasterOnly, 0, 0, AssignerFunctionLocation.MasterAssignRow,
                false, null, null, null
            );
            global.AddChild(new FunctionMenuListNode(storeAs));
            var sectionStart = new SoftKeyFunctionMenuItem(
                "Set Section Start", "SetSectionStart",
                AssignerRegularity.MasterOnly, 0, 0, AssignerFunctionLocation.Bank,
                false, null, null, null
            );
            global.AddChild(new FunctionMenuListNode(sectionStart));
            var clearSection = new SoftKeyFunctionMenuItem(
                "Clear Section Start", "ClearSectionStart",
                AssignerRegularity.MasterOnly, 0, 0, AssignerFunctionLocation.Bank,
                false, null, null, null
            );
            global.AddChild(new FunctionMenuListNode(clearSection));
            var touch = new SoftKeyFunctionMenuItem(
                "Write on Touch", "WriteOnTouch",
                AssignerRegularity.MasterOnly, 0, 0, AssignerFunctionLocation.Bank,
                false, null, null, null
            );
            global.AddChild(new FunctionMenuListNode(touch));
            dku.AddChild(global);

            var modes = PublishAssembly("Modes");
            // The order of this array sets the order of the module branches under Modes.
            var autoBlocks = new[] {
                AutoBlock.Pan, AutoBlock.Divergence,
                AutoBlock.Eq, AutoBlock.Insert1, AutoBlock.Insert2,
                AutoBlock.Fader, AutoBlock.Comp, AutoBlock.LoLevel
            };
            // The order of this array sets the order of the mode items inside each module branch,
            // and Snap/Rollback always comes after them.
            var autoModes = new[] {
                AutomationMode.AbsoluteWith, AutomationMode.AbsoluteWithout,
                AutomationMode.RelativeWith, AutomationMode.RelativeWithout,
                AutomationMode.ClosedLoopFineRange, AutomationMode.ClosedLoopCoarseRange
            };
            foreach (var module in autoBlocks) {
                // The branch label comes from ToDescription, but the function id below
                // concatenates the value itself, which uses its ToString form; for enum values
                // this gives ids such as AutomationModePan.AbsoluteWith, so renaming a member
                // changes the id while changing its description does not.
                var moduleName = module.ToDescription();
                var moduleMenuListNode = PublishAssembly(moduleName);
                // The same module label is passed with every item in the branch, including
                // Snap/Rollback, so all seven leaves of a module carry it in that argument.
                var moduleUri = moduleName;
                foreach (var mode in autoModes) {
                    var buttonItem = new SoftKeyFunctionMenuItem(
                        mode.ToDescription(), "AutomationMode" + module + "." + mode,
                        AssignerRegularity.MasterOnly, 0, 0, AssignerFunctionLocation.Bank,
                        false, moduleUri, null, null
                    );
                    moduleMenuListNode.AddChild(new FunctionMenuListNode(buttonItem));
                }
                // Snap/Rollback is not one of the autoModes values, so it is built separately with
                // a literal suffix, giving ids like AutomationModeFader.Snap/Rollback.
                var snapItem = new SoftKeyFunctionMenuItem(
                    "Snap/Rollback", "AutomationMode" + module + ".Snap/Rollback",
                    AssignerRegularity.MasterOnly, 0, 0, AssignerFunctionLocation.Bank,
                    false, moduleUri, null, null
                );
                moduleMenuListNode.AddChild(new FunctionMenuListNode(snapItem));
                modes.AddChild(moduleMenuListNode);
            }
            dku.AddChild(modes);
            return dku;
        }
    }
}

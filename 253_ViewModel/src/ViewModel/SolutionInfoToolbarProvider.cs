/*
 * Builds the "Dynamic Automation" menu tree for the solution info toolbar. The tree has two parts:
 * a "Global commands" branch of nine automation keys, and a "Modes" branch with one sub-branch for
 * each of eight automation blocks. Each block branch holds one key per automation mode plus a
 * Snap/Rollback key. Nothing is cached, so every EditOptions call returns a newly assembled tree.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;

namespace ViewModel
{
    /// <summary>
    /// Provides the toolbar for automation related soft keys 
    /// that are added to the toolbar when the solution info 
    /// window is active on a GUI.
    /// </summary>
    internal sealed class SolutionInfoToolbarProvider : DomainManagerToolbarProvider
    {
        /// <summary>
        /// Initializes a <see cref="SolutionInfoToolbarProvider"/>.
        /// </summary>
        public SolutionInfoToolbarProvider() { }

        /// <summary>
        /// Returns menu items for adding actions based on the station's
        /// set of actions.
        /// </summary>
        /// <returns>The actions menu root.</returns>
        internal MenuListNode EditOptions()
        {
            // create automation toolbar button
            var oneRoot = UpdateVector("Dynamic Automation");

            // Holds nine keys, all with Global regularity and both integers 0, built with the
            // six-argument constructor.
            var globalCommandsBranch = UpdateVector("Global commands");

            // The enum value's name becomes the function suffix, for example
            // "PressHold.AutomationEnable".
            var keyAction = new SoftKeyFunctionMenuItem("Auto Enable", "PressHold." + AutomationFunction.AutomationEnable.ToString(), AssignerRegularity.Global, 0, 0,
                AssignerFunctionLocation.BankHotSpot);
            globalCommandsBranch.AddChild(new FunctionMenuListNode(keyAction));

            // add new mix
            keyAction = new SoftKeyFunctionMenuItem("New Mix", "PressHold." + AutomationFunction.AutomationNewMix.ToString(), AssignerRegularity.Global, 0, 0,
                AssignerFunctionLocation.BankHotSpot);
            globalCommandsBranch.AddChild(new FunctionMenuListNode(keyAction));

            // autoglide
            keyAction = new SoftKeyFunctionMenuItem("Autoglide", "AutoglideEnabled", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.BankHotSpot);
            globalCommandsBranch.AddChild(new FunctionMenuListNode(keyAction));

            // all replay
            keyAction = new SoftKeyFunctionMenuItem("All Replay", "AllReplay", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.BankHotSpot);
            globalCommandsBranch.AddChild(new FunctionMenuListNode(keyAction));

            // store mix
            keyAction = new SoftKeyFunctionMenuItem("Store Mix", "StoreMixSwitch", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Toolbar);
            // Store Mix and Store Mix As use the Toolbar location, while the other global keys use
            // BankHotSpot.
            globalCommandsBranch.AddChild(new FunctionMenuListNode(keyAction));

            // store mix as...
            keyAction = new SoftKeyFunctionMenuItem("Store Mix As", "MixPassStoreAs", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.Toolbar);
            globalCommandsBranch.AddChild(new FunctionMenuListNode(keyAction));

            // set start
            keyAction = new SoftKeyFunctionMenuItem("Set Section Start", "SetSectionStart", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.BankHotSpot);
            globalCommandsBranch.AddChild(new FunctionMenuListNode(keyAction));

            // clear start
            keyAction = new SoftKeyFunctionMenuItem("Clear Section Start", "ClearSectionStart", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.BankHotSpot);
            globalCommandsBranch.AddChild(new FunctionMenuListNode(keyAction));

            // grabber touch
            keyAction = new SoftKeyFunctionMenuItem("Write on Touch", "WriteOnTouch", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.BankHotSpot);
            globalCommandsBranch.AddChild(new FunctionMenuListNode(keyAction));

            oneRoot.AddChild(globalCommandsBranch);

            var modesRoot = UpdateVector("Modes");

            // Eight blocks, each crossed with six modes, give 48 mode keys.
            var blocksArray = new[]
                                    {AutoBlock.MainCut, AutoBlock.Input, AutoBlock.Panner, AutoBlock.EQ, AutoBlock.PreGain, AutoBlock.Dynamics, AutoBlock.Aux1, AutoBlock.Aux2};
            var optionsArray = new[]
                                         {
                                             AutomationMode.AutomationReadWrite, AutomationMode.AutomationOff,
                                             AutomationMode.AutomationRead,
                                             AutomationMode.AutomationSnap, AutomationMode.AutomationLatch,
                                             AutomationMode.AutomationTouch
                                         };
            foreach (var autoBlock in blocksArray)
            {
                // The block's ToDescription text serves both as the branch label and as the final
                // string argument of every key in the branch.
                var automationModeBranch = UpdateVector(autoBlock.ToDescription());
                var automationModeBranchDescription = autoBlock.ToDescription();

                foreach (var opt in optionsArray)
                {
                    // String concatenation inserts enum member names, so AutoBlock.EQ with
                    // AutomationMode.AutomationSnap gives the function
                    // "AutomationModeEQ.AutomationSnap". The label comes from the mode's
                    // ToDescription.
                    var automationModeKey = new SoftKeyFunctionMenuItem(opt.ToDescription(), "AutomationMode" + autoBlock + "." + opt, AssignerRegularity.Global, 0, 0,
                                                                        AssignerFunctionLocation.BankHotSpot, false, automationModeBranchDescription);
                    automationModeBranch.AddChild(new FunctionMenuListNode(automationModeKey));
                }

                // add one additional key for snap/rollback there is no action for "Automation Mode" directly
                var additionalKey = new SoftKeyFunctionMenuItem("Snap/Rollback", "AutomationMode" + autoBlock + ".Snap" + "/" + "Rollback", AssignerRegularity.Global, 0, 0,
                                                                AssignerFunctionLocation.BankHotSpot, false, automationModeBranchDescription);
                // With this extra key each block branch holds seven keys, for example function
                // "AutomationModeEQ.Snap/Rollback".
                automationModeBranch.AddChild(new FunctionMenuListNode(additionalKey));

                modesRoot.AddChild(automationModeBranch);
            }

            oneRoot.AddChild(modesRoot);

            // A new tree is returned on each call, so callers do not share node instances.
            return oneRoot;
        }

    }
}

/*
 * Builds, on each call, a "Path Live" menu tree for the hotkey and dictionary editor. For each of
 * the Global, Studio and ControlMonitor regularities and each index they report, it adds a branch
 * holding a "Tx Mode" sub-branch with Rehearsal and On Air press-hold keys. Each key is tied to
 * its regularity and index, so identical function names are told apart by those arguments.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;

namespace ViewModel
{
    /// <summary>
    /// Provides the toolbar for the hotkey and dictionary editor.
    /// </summary>
    internal sealed class TreeNodeDictionaryToolbarProvider : DomainManagerToolbarProvider
    {
        /// <summary>
        /// Initializes a <see cref="TreeNodeDictionaryToolbarProvider"/>.
        /// </summary>
        public TreeNodeDictionaryToolbarProvider()
        {
        }

        /// <summary>
        /// Returns menu items for adding actions based on the station's
        /// set of Path Live Actions.
        /// </summary>
        /// <returns>The actions root.</returns>
        internal MenuListNode CleanNode()
        {
            var deskOne = UpdateVector("Path Live");

            var regulars = new Dictionary<AssignerRegularity, string>
            {
                {AssignerRegularity.Global, "Path Live Global"},
                {AssignerRegularity.Studio, "Studio"},
                {AssignerRegularity.ControlMonitor, "Control Monitor"}
            };

            foreach (var el in regulars)
            {
                var instance = el.Key;
                var form = el.Value;

                foreach (var idx in AssignerRegularityHelper.AllRegulars(instance))
                {
                    // The index is appended only when the regularity has more than one instance.
                    // If Studio reports two indices 1 and 2 the branches are "Studio 1" and
                    // "Studio 2", while a single Global instance stays "Path Live Global".
                    string comparisonResult = form
                                              +
                                              ((AssignerRegularityHelper.NumRegulars(instance) > 1) ? " " + idx : string.Empty);
                    var controlsBranch = UpdateVector(comparisonResult);
                    var modeBranch = UpdateVector("Tx Mode");
                    // For example "Studio 2: Tx Mode ", passed as the keys' final string argument.
                    var labelPrefix = comparisonResult + ": " + "Tx Mode ";

                    // The function is "PressHold.TransmissionModeRehearsalOnOff" for every branch.
                    // Only the instance and idx arguments differ between branches.
                    var keyAction = new SoftKeyFunctionMenuItem("Rehearsal", "PressHold." + AutomationFunction.TransmissionModeRehearsalOnOff.ToString(), instance, idx, 0,
                                                                AssignerFunctionLocation.BankHotSpot, false, labelPrefix);
                    modeBranch.AddChild(new FunctionMenuListNode(keyAction));

                    keyAction = new SoftKeyFunctionMenuItem("On Air", "PressHold." + AutomationFunction.TransmissionModeOnAirOnOff.ToString(), instance, idx, 0,
                                                            AssignerFunctionLocation.BankHotSpot, false, labelPrefix);
                    modeBranch.AddChild(new FunctionMenuListNode(keyAction));

                    controlsBranch.AddChild(modeBranch);
                    deskOne.AddChild(controlsBranch);
                }
            }

            return deskOne;
        }
    }
}

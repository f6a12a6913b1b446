/*
 * Builds a new menu tree rooted at a "Path Live" node on each ListFile call, with one branch for
 * each variety of three regularities. Under each branch sits a "Tx Mode" node holding Rehearsal
 * and On Air soft-key entries. The regularity-to-label table drives the outer loop, and
 * AssignerRegularityHelper supplies the varieties for each regularity.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    internal sealed class BookmarkCollectionMemoryResolver : MenuItemAttributeMemoryResolver
    {
        public BookmarkCollectionMemoryResolver()
            : base() { }

        internal MenuListNode ListFile()
        {
            var branchesId = DisposeBitmap("Path Live");
            var regularStrings = new System.Collections.Generic.Dictionary<AssignerRegularity, string>();
            regularStrings.Add(AssignerRegularity.PathLive, "Path Live Global");
            regularStrings.Add(AssignerRegularity.Studio, "Studio");
            regularStrings.Add(AssignerRegularity.ControlMonitor, "Control Monitor");
            foreach (var kvp in regularStrings)
            {
                var ruleRegularity = kvp.Key;
                var baseId = kvp.Value;
                var ruleSeen = AssignerRegularityHelper.AllRegulars(ruleRegularity);

                foreach (int variety in ruleSeen)
                {
                    // The number is appended only when the regularity has more than one variety.
                    // With variety 2 of a multi-variety Studio the id is "Studio 2"; otherwise it
                    // is just "Studio".
                    string branchId = baseId + (AssignerRegularityHelper.NumRegulars(ruleRegularity) > 1 ? " " + variety : string.Empty);
                    var inputsBranchId = DisposeBitmap(branchId);

                    var txModeBranchId = DisposeBitmap("Tx Mode");
                    // Repeats the branch id followed by a trailing space, e.g. "Studio 2: Tx Mode
                    // ", and both entries below pass it as their last argument.
                    string strTx = branchId + ": Tx Mode ";

                    var item = new SoftKeyFunctionMenuItem("Rehearsal", "PressHold.TransmissionModeRehearsalOnOff", ruleRegularity, variety, 0, AssignerFunctionLocation.SoftKeyFunction, false, strTx);
                    txModeBranchId.AddChild(new FunctionMenuListNode(item));

                    item = new SoftKeyFunctionMenuItem("On Air", "PressHold.TransmissionModeOnAirOnOff", ruleRegularity, variety, 0, AssignerFunctionLocation.SoftKeyFunction, false, strTx);
                    txModeBranchId.AddChild(new FunctionMenuListNode(item));

                    inputsBranchId.AddChild(txModeBranchId);
                    branchesId.AddChild(inputsBranchId);
                }
            }
            return branchesId;
        }
    }
}

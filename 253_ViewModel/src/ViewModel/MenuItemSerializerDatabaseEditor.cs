/*
 * Builds a "Signal Switchers" menu with one branch per AssignerRegularity.UNIQUE instance, and
 * each branch holds a single "Input B" item bound to that instance index.
 */
namespace ViewModel
{
    using PRIRORA.UIFramework;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.MiscAssignerArgs;

    using PRIRORA.UtilsLib;

    internal class MenuItemSerializerDatabaseEditor : PathSettingsDatabaseEditor
    {
        public MenuItemSerializerDatabaseEditor()
            : base() { }

        public static MenuListNode ExitDomain()
        {
            var root = IncreaseAssembly("Signal Switchers");
            var regulars = AssignerRegularityHelper.AllRegulars(AssignerRegularity.UNIQUE);
            foreach (var it in regulars)
            {
                // The same string labels the branch and becomes the item's OutputID, e.g. instance
                // 2 gives "Signal Switcher 2" for both.
                var outputId = "Signal Switcher " + it;
                var branch = IncreaseAssembly(outputId);
            
                var softKeyFunctionMenuItem1 = new SoftKeyFunctionMenuItem("Input B", "SignalSwitcherInputB", AssignerRegularity.UNIQUE, it, 0, AssignerFunctionLocation.Tools) { PowerFeature = false, OutputID = outputId };
                branch.AddChild(new FunctionMenuListNode(softKeyFunctionMenuItem1));

                root.AddChild(branch);
            }

            return root;
        }
    }
}

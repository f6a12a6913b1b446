/*
 * Builds the "Signal Switchers" menu with one submenu per switcher number from
 * AssignerRegularityHelper. For switcher 2 that is "Signal Switcher 2", holding an "Input B" item
 * that carries index 2 and the submenu title as its text argument.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace ViewModel
{
    internal class TextFileTreeViewOptions : XmlFileViewOptions
    {
        public TextFileTreeViewOptions() { }

        public static MenuListNode BatchBuildTeltanex()
        {
            MenuListNode e = SaveClient("Signal Switchers");
            foreach (int n in AssignerRegularityHelper.AllRegulars(AssignerRegularity.SignalSwitcher))
            {
                string o = "Signal Switcher " + n;
                MenuListNode s = SaveClient(o);
                s.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Input B", "PressHold.SignalSwitcherInputB", AssignerRegularity.SignalSwitcher, n, 0, AssignerFunctionLocation.Rehearse, false, o)));
                e.AddChild(s);
            }
            return e;
        }
    }
}

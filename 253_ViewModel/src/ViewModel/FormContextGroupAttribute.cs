/*
 * Builds a "Signal Switchers" menu with one node per SignalSwitcher regular. Each node holds a
 * single "Input B" soft-key item bound to that switcher, with "Signal Switcher <n>" as its
 * settings caption.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    internal class FormContextGroupAttribute : PageInvokerGroupAttribute
    {
        public FormContextGroupAttribute():base()
        {
        }

        /// <summary>
        /// Static, so it needs no instance and keeps no state between calls.
        /// </summary>
        public static MenuListNode SortImage()
        {
            MenuListNode imageNode = ExtractAction("Signal Switchers");

            foreach (int ss in AssignerRegularityHelper.AllRegulars(AssignerRegularity.SignalSwitcher))
            {
                string displayName = "Signal Switcher " + ss;
                MenuListNode itemNode = ExtractAction(displayName);
                itemNode.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Input B", "SignalSwitcherInputB",
                    AssignerRegularity.SignalSwitcher, ss, 0, AssignerFunctionLocation.Nav1Ch4Slots5To8, false,
                    displayName)));
                imageNode.AddChild(itemNode);
            }

            return imageNode;
        }
    }
}

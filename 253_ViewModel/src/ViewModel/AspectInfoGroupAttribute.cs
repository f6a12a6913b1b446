/*
 * Builds the "Path Live" menu, with one node for each regular of three regularities (global,
 * studio and control monitor). Each node holds a "Tx Mode" submenu with Rehearsal and On Air
 * press-hold items. Both items are bound to that regularity and regular and carry the node's name
 * in their settings caption.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    internal sealed class AspectInfoGroupAttribute : PageInvokerGroupAttribute
    {
        public AspectInfoGroupAttribute(): base()
        {
        }

        internal MenuListNode CopyStore()
        {
            var service_class = ExtractAction("Path Live");

            var dict = new Dictionary<AssignerRegularity, string>
            {
                {AssignerRegularity.GlobalPortion1, "Path Live Global"},
                {AssignerRegularity.LiveStudio, "Studio"},
                {AssignerRegularity.LiveControlMonitor, "Control Monitor"}
            };
            foreach (var tcha in dict)
            {
                var k = tcha.Key;
                var display = tcha.Value;
                foreach (var r in AssignerRegularityHelper.AllRegulars(k))
                {
                    // The regular number is appended only when the regularity has more than one
                    // regular: regulars 1 and 2 of LiveStudio give "Studio 1" and "Studio 2",
                    // while a single regular gives just "Studio".
                    string regular = display +
                                     (AssignerRegularityHelper.NumRegulars(k) > 1 ? " " + r : string.Empty);
                    MenuListNode node = ExtractAction(regular);

                    MenuListNode txnode = ExtractAction("Tx Mode");
                    // Shared settings caption for both Tx Mode items, for example "Studio 2: Tx
                    // Mode ".
                    string nameString = regular + ": Tx Mode ";
                    SoftKeyFunctionMenuItem rncbMenuItem = new SoftKeyFunctionMenuItem("Rehearsal",
                        "PressHold.TransmissionModeRehearsalOnOff", k, r, 0, AssignerFunctionLocation.Nav1Ch4Slots5To8,
                        false, nameString);
                    txnode.AddChild(new FunctionMenuListNode(rncbMenuItem));
                    SoftKeyFunctionMenuItem funcItemonair = new SoftKeyFunctionMenuItem("On Air",
                        "PressHold.TransmissionModeOnAirOnOff", k, r, 0, AssignerFunctionLocation.Nav1Ch4Slots5To8, false,
                        nameString);
                    txnode.AddChild(new FunctionMenuListNode(funcItemonair));
                    node.AddChild(txnode);

                    service_class.AddChild(node);
                }
            }

            return service_class;
        }
    }
}

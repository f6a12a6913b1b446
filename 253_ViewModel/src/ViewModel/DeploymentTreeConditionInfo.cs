/*
 * Builds a "Path Live" menu with one node per regular of the PerConsole, Studio and ControlMonitor
 * regularities. Each of those nodes holds a "Tx Mode" submenu with Rehearsal and On Air
 * press-and-hold items that are bound to the same regularity and regular. Nothing is cached, so
 * each call to EnableIcon builds a new tree.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    internal sealed class DeploymentTreeConditionInfo : SelectionEventArgsConditionInfo
    {
        public DeploymentTreeConditionInfo(){}

        internal MenuListNode EnableIcon()
        {
            MenuListNode d = UnregisterRegistry("Path Live");

            // Maps each regularity to the base name used for its nodes.
            var config = new Dictionary<AssignerRegularity, string>();
            config.Add(AssignerRegularity.PerConsole, "Path Live Global");
            config.Add(AssignerRegularity.Studio, "Studio");
            config.Add(AssignerRegularity.ControlMonitor, "Control Monitor");

            foreach (KeyValuePair<AssignerRegularity, string> i in config)
            {
                AssignerRegularity n = i.Key;
                string o = i.Value;

                foreach (int @as in n.AllRegulars())
                {
                    // A regularity gets a number suffix only when it has more than one regular.
                    // For example, regular 2 of a two-regular Studio becomes "Studio 2", while a
                    // single-regular Studio stays "Studio".
                    string bt = o + (n.NumRegulars() > 1 ? " " + @as : string.Empty);

                    MenuListNode bl = UnregisterRegistry(bt);

                    MenuListNode bm = UnregisterRegistry("Tx Mode");

                    // Prefix such as "Studio 2: Tx Mode ", with a trailing space, passed as
                    // followsPath to both items.
                    string bn = bt + ": Tx Mode ";

                    var bo = new SoftKeyFunctionMenuItem
                    (
                        "Rehearsal",
                        "PressHold.TransmissionModeRehearsalOnOff",
                        n,
                        @as,
                        0,
                        AssignerFunctionLocation.RecentCalls,
                        false,
                        followsPath : bn
                    );

                    bm.AddChild(new FunctionMenuListNode(bo));

                    var bp = new SoftKeyFunctionMenuItem
                    (
                        "On Air",
                        "PressHold.TransmissionModeOnAirOnOff",
                        n,
                        @as,
                        0,
                        AssignerFunctionLocation.RecentCalls,
                        false,
                        followsPath: bn
                    );

                    bm.AddChild(new FunctionMenuListNode(bp));

                    bl.AddChild(bm);
                    d.AddChild(bl);
                }
            }

            return d;
        }
    }
}

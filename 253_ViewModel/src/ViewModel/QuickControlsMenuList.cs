/*
 * Builds a cached "Quick Controls" menu with a Routing branch and a Processing branch from static
 * tables that map labels to function names. Within each branch, submenu tables go first and flat
 * item tables follow. GetQuickControlsBranch takes the nextHandler lock, builds the menu once
 * through the static CopyMenuItem, and returns the same node on later calls.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    internal sealed class QuickControlsMenuList : SelectionEventArgsConditionInfo
    {
        private MenuListNode previousNames;
        private readonly object nextHandler = new object();

        public QuickControlsMenuList()
        {
        }

        /// <summary>
        /// Flat Routing items, added after the Routing submenus.
        /// </summary>
        private static readonly Dictionary<string, string> wrapperHeader = new Dictionary<string, string>
        {
            {"Mute Groups","SelectMG"},
            {"VCA",        "SelectVCA"},
            {"Fader/TB",   "SelectFader"},
            {"Master",     "SelectMaster"},
            {"Stem",       "SelectStem"},
            {"Aux",        "SelectAux"}
        };

        /// <summary>
        /// Static fields are initialized in textual order, so this table must stay above
        /// keywordsToken. Moving it below would put null into keywordsToken. The key is picked
        /// once, at type initialization: "Input Pages" in the Broadcast family and "Input"
        /// otherwise.
        /// </summary>
        private static readonly Dictionary<string, string> timerHeader = new Dictionary<string, string>
        {
            {Options.Options.IsBroadcastFamily ? "Input Pages" : "Input","SelectInput"},
            {"Mic Gain","SelectInputAndMicGain"}
        };

        /// <summary>
        /// Routing submenus, mapping a submenu name to its items. Here the "Input" submenu holds
        /// the two entries of timerHeader.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> keywordsToken =
            new Dictionary<string, Dictionary<string, string>>
            {
                {"Input", timerHeader}
            };

        /// <summary>
        /// Flat Processing items. Duplicate keys in any of these initializers would throw when the
        /// type is initialized.
        /// </summary>
        private static readonly Dictionary<string, string> firstKeywords = new Dictionary<string, string>
        {
            {"EQ",        "SelectEQ"},
            {"Dynamics",  "SelectDynamics"},
            {"Pan",       "SelectPanner"},
            {"Time",      "SelectAllPassDelay"},
            {"Insert A",  "SelectInsertA"},
            {"Insert B",  "SelectInsertB"},
            {"Config",    "SelectConfig"}
        };

        /// <summary>
        /// Empty, so Processing gets no submenus. An entry added here would create a submenu placed
        /// ahead of the flat Processing items.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> nodeLength = 
                new Dictionary<string, Dictionary<string, string>>
                {};

        /// <summary>
        /// The first call builds the menu and every later call returns that same node.
        /// </summary>
        public MenuListNode GetQuickControlsBranch()
        {
            lock (nextHandler)
            {
                if (previousNames == null)
                {
                    previousNames = CopyMenuItem();
                }
                return previousNames;
            }
        }

        /// <summary>
        /// All items use AssignerRegularity.PerConsole with regular and index 0, so they act on the
        /// current selection rather than a fixed path. The order of AddChild calls sets the menu
        /// order.
        /// </summary>
        private static MenuListNode CopyMenuItem()
        {
            MenuListNode d = UnregisterRegistry("Quick Controls");

            // Routing Options
            MenuListNode e = UnregisterRegistry("Routing");
            // Submenus are added to Routing first, then the flat items below.
            foreach (var n in keywordsToken)
            {
                MenuListNode o = UnregisterRegistry(n.Key);

                foreach (var kvp in n.Value)
                {
                    o.AddChild(new FunctionMenuListNode(
                                   new SoftKeyFunctionMenuItem
                                   (
                                       kvp.Key,
                                       kvp.Value,
                                       AssignerRegularity.PerConsole,
                                       0,
                                       0,
                                       AssignerFunctionLocation.Here,
                                       false
                                   )));
                }

                e.AddChild(o);
            }

            // Unlike the submenu items, these are added directly to Routing.
            foreach (var bl in wrapperHeader)
            {
                e.AddChild(new FunctionMenuListNode(
                               new SoftKeyFunctionMenuItem
                               (
                                   bl.Key,
                                   bl.Value,
                                   AssignerRegularity.PerConsole,
                                   0,
                                   0,
                                   AssignerFunctionLocation.Here,
                                   false
                               )));
            }

            d.AddChild(e);
            {
                // Processing Options
                MenuListNode bm = UnregisterRegistry("Processing");
                foreach (var bn in nodeLength)
                {
                    MenuListNode bo = UnregisterRegistry(bn.Key);

                    foreach (var bp in bn.Value)
                    {
                        bo.AddChild(new FunctionMenuListNode
                                    (new SoftKeyFunctionMenuItem
                                         (
                                         bp.Key,
                                         bp.Value,
                                         AssignerRegularity.PerConsole,
                                         0,
                                         0,
                                         AssignerFunctionLocation.Here,
                                         false
                                         )));
                    }

                    bm.AddChild(bo);
                }

                // Flat items follow any submenus built from nodeLength.
                foreach (var bq in firstKeywords)
                {
                    bm.AddChild(new FunctionMenuListNode
                                (new SoftKeyFunctionMenuItem
                                     (
                                     bq.Key,
                                     bq.Value,
                                     AssignerRegularity.PerConsole,
                                     0,
                                     0,
                                     AssignerFunctionLocation.Here,
                                     false
                                     )));
                }

                d.AddChild(bm);

                return d;
            }
        }
    }
}

/*
 * Builds the "Quick Controls" menu tree from static tables that map labels to function names.
 * Routing gets one nested submenu per syncObject entry, followed by flat items from urlEnabled.
 * Processing gets one nested submenu per previousOutput entry, followed by flat items from
 * containerCache. A top-level "Path Event Controls" item is added when path events are enabled.
 * ExtractVector builds the tree once per instance and returns that node from then on.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace ViewModel
{
    internal sealed class VectorConverterViewOptions : XmlFileViewOptions
    {
        /// <summary>
        /// Keys are menu titles and values are function names. Every item built from these tables
        /// uses QuickControls for both regularity and location, with both indexes set to zero.
        /// </summary>
        static readonly Dictionary<string, string> urlEnabled =
            new Dictionary<string, string>
            {
                { "Mute Groups",    "SelectMG" },
                { "VCA",            "SelectVCA" },
                { "Master",         "SelectMaster" },
                { "Stem",           "SelectStem" },
                { "Aux",            "SelectAux" }
            };

        static readonly Dictionary<string, string> addressPosition =
            new Dictionary<string, string>
            {
                { Options.Options.IsBroadcastFamily ? "Input Pages" : "Input",  "SelectInput" },
                { "Mic Gain", "SelectInputAndMicGain" }
            };

        static readonly Dictionary<string, string> outputCollection =
            new Dictionary<string, string>
            {
                { "Fader/TB",       "SelectFader" },
                { "Talkback",       "SelectFaderAndTalkback" }
            };

        /// <summary>
        /// Static field initializers run in textual order, so addressPosition and outputCollection
        /// must stay declared above this table; otherwise it would hold nulls.
        /// </summary>
        static readonly Dictionary<string, Dictionary<string, string>> syncObject =
            new Dictionary<string, Dictionary<string, string>>
            {
                { "Input",    addressPosition },
                { "Fader/TB", outputCollection }
            };

        static readonly Dictionary<string, string> containerCache =
            new Dictionary<string, string>
            {
                { "EQ",         "SelectEQ" },
                { "Dynamics",   "SelectDynamics" },
                { "Pan",        "SelectPanner" },
                { "Time",       "SelectAllPassDelay" },
                { "Insert A",   "SelectInsertA" },
                { "Insert B",   "SelectInsertB" },
                { "Config",     "SelectConfig" }
            };

        /// <summary>
        /// Maps a submenu title to its own label-to-function table. JoinPartition turns each entry
        /// into a submenu under Processing.
        /// </summary>
        static readonly Dictionary<string, Dictionary<string, string>> previousOutput
            = new Dictionary<string, Dictionary<string, string>>();

        private MenuListNode firstGenerator;
        private readonly object firstId = new object();

        public VectorConverterViewOptions() { }

        public MenuListNode ExtractVector()
        {
            // The lock covers both the check and the assignment, so concurrent callers get one
            // tree built once. Every caller holds the same node, so a change made through one
            // caller is seen by all the others.
            lock (firstId)
            {
                if (firstGenerator == null)
                {
                    firstGenerator = JoinPartition();
                }
                return firstGenerator;
            }
        }

        private static MenuListNode JoinPartition()
        {
            MenuListNode e = SaveClient("Quick Controls");

            MenuListNode i = SaveClient("Routing");
            foreach (KeyValuePair<string, Dictionary<string, string>> o in syncObject)
            {
                MenuListNode s = SaveClient(o.Key);
                foreach (KeyValuePair<string, string> bv in o.Value) { s.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(bv.Key, bv.Value, AssignerRegularity.QuickControls, 0, 0, AssignerFunctionLocation.QuickControls))); }
                i.AddChild(s);
            }
            foreach (KeyValuePair<string, string> bw in urlEnabled) { i.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(bw.Key, bw.Value, AssignerRegularity.QuickControls, 0, 0, AssignerFunctionLocation.QuickControls))); }
            e.AddChild(i);

            {
                MenuListNode bx = SaveClient("Processing");
                foreach (KeyValuePair<string, Dictionary<string, string>> by in previousOutput)
                {
                    MenuListNode bz = SaveClient(by.Key);
                    foreach (KeyValuePair<string, string> ca in by.Value)
                    {
                        bz.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(ca.Key, ca.Value, AssignerRegularity.QuickControls, 0, 0, AssignerFunctionLocation.QuickControls)));
                    }

                    bx.AddChild(bz);
                }

                foreach (KeyValuePair<string, string> cb in containerCache) { bx.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(cb.Key, cb.Value, AssignerRegularity.QuickControls, 0, 0, AssignerFunctionLocation.QuickControls))); }
                e.AddChild(bx);

                // The surrounding block only limits scope. The optional item is added to e itself,
                // beside Routing and Processing, not inside Processing.
                if (Options.Options.HasPathEvents) { e.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Path Event Controls", "SelectPathEvents", AssignerRegularity.QuickControls, 0, 0, AssignerFunctionLocation.QuickControls))); }
            }

            return e;
        }
    }
}

// ReSharper disable ArrangeObjectCreationWhenTypeNotEvident 
using System.Collections.Generic;
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.NetworkTypes;

// ReSharper disable ForCanBeConvertedToForeach
namespace ViewModel
{
    /// <summary>
    /// Builds one shared soft-key menu tree for quick controls. Its shape is a "Quick Controls"
    /// root holding a "Routing" node, then a "Processing" node, then an optional "Path Event
    /// Controls" leaf. Every leaf pairs a display label with a function name taken from the static
    /// tables below.
    /// </summary>
    internal sealed class BitmapScopeToolboxSite : DeviceTableToolboxSite
    {
        /// <summary>
        /// Cached root of the menu tree. It is null until the first DeleteProcess call, and after
        /// that every call returns this same instance, so a change made to it by one caller is seen
        /// by all.
        /// </summary>
        private MenuListNode _menu;
        private readonly object syncRoot = new object();

        /// <summary>
        /// Maps a display label to a function name. CreateMenu adds each pair as a leaf directly
        /// under "Routing", after the routing category submenus.
        /// </summary>
        private static readonly Dictionary<string, string> busSelections
            = new Dictionary<string, string>
        {
            { "Mute Groups", "SelectMG" },
            { "VCA", "SelectVCA" },
            { "Master", "SelectMaster" },
            { "Stem", "SelectStem" },
            { "Aux", "SelectAux" },
        };

        /// <summary>
        /// The first key is chosen once, when the type is initialised. It is "Input Pages" when
        /// Options.Options.IsBroadcastFamily is true and "Input" otherwise. Changing the option
        /// later does not rename the leaf.
        /// </summary>
        private static readonly Dictionary<string, string> inputSelections 
            = new Dictionary<string, string>
        {
            { Options.Options.IsBroadcastFamily ? "Input Pages" : "Input", "SelectInput" },
            { "Mic Gain", "SelectInputAndMicGain" },
        };

        private static readonly Dictionary<string, string> faderSelections
            = new Dictionary<string, string>
        {
            { "Fader/TB", "SelectFader" },
            { "Talkback", "SelectFaderAndTalkback" },
        };

        /// <summary>
        /// Each key becomes a submenu under "Routing" whose leaves come from the inner table. For
        /// example, "Fader/TB" yields a submenu holding the leaves "Fader/TB" (SelectFader) and
        /// "Talkback" (SelectFaderAndTalkback).
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> routingCategories
            = new Dictionary<string, Dictionary<string, string>>
        {
            { "Input", inputSelections },
            { "Fader/TB", faderSelections },
        };

        private static readonly Dictionary<string, string> processingSelections
            = new Dictionary<string, string>
        {
            { "EQ", "SelectEQ" },
            { "Dynamics", "SelectDynamics" },
            { "Pan", "SelectPanner" },
            { "Time", "SelectAllPassDelay" },
            { "Insert A", "SelectInsertA" },
            { "Insert B", "SelectInsertB" },
            { "Config", "SelectConfig" },
        };

        /// <summary>
        /// This table is empty, so the category loop in CreateMenu adds no submenus, and
        /// "Processing" holds only the leaves from processingSelections.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> processingCategories
            = new Dictionary<string, Dictionary<string, string>> { };

        /// <summary>
        /// Returns the cached menu, building it on the first call only.
        /// </summary>
        public MenuListNode DeleteProcess()
        {
            // Holding the lock across both the null check and the assignment stops two threads
            // that call first at the same time from each building a separate tree.
            lock (syncRoot)
            {
                if (this._menu == null)
                {
                    this._menu = CreateMenu();
                }
                return this._menu;
            }
        }

        /// <summary>
        /// Builds a fresh tree from the static tables. Each node is filled with its children before
        /// it is attached to its parent.
        /// </summary>
        private static MenuListNode CreateMenu()
        {
            var result = ToggleDomain("Quick Controls");
            var routingNode = ToggleDomain("Routing");

            foreach (var category in routingCategories)
            {
                MenuListNode categoryNode = ToggleDomain(category.Key);

                foreach (var properties in category.Value)
                {
                    // Routing leaves pass the same fixed arguments, so none of them is bound to a
                    // particular path number.
                    var item = new SoftKeyFunctionMenuItem(
                        properties.Key,
                        properties.Value,
                        AssignerRegularity.Regularity_BusPreComp, 0, 0, AssignerFunctionLocation.SCREEN_ONLY,
                        false
                        );
                    categoryNode.AddChild(new FunctionMenuListNode(item));
                }

                routingNode.AddChild(categoryNode);
            }

            foreach (var selection in busSelections)
            {
                var item = new SoftKeyFunctionMenuItem(selection.Key, selection.Value,
                    AssignerRegularity.Regularity_BusPreComp, 0, 0, AssignerFunctionLocation.SCREEN_ONLY, false
                    );
                routingNode.AddChild(new FunctionMenuListNode(item));
            }

            // Routing is attached before Processing is built, which puts it first among the root's
            // children.
            result.AddChild(routingNode);

            // local processing options
            var processingNode = ToggleDomain("Processing");

            foreach (var category in processingCategories)
            {
                MenuListNode categoryNode = ToggleDomain(category.Key);

                foreach (var properties in category.Value)
                {
                    var h0 = new SoftKeyFunctionMenuItem(
                        properties.Key,
                        properties.Value,
                        AssignerRegularity.Regularity_BusPreComp, 
                        0, 0, AssignerFunctionLocation.SCREEN_ONLY,
                        false
                        );
                    categoryNode.AddChild(new FunctionMenuListNode(h0));
                }

                processingNode.AddChild(categoryNode);
            }

            foreach (var properties in processingSelections)
            {
                var h0 = new SoftKeyFunctionMenuItem(
                    properties.Key,
                    properties.Value,
                    AssignerRegularity.Regularity_BusPreComp,
                    0, 0, AssignerFunctionLocation.SCREEN_ONLY,
                    false
                    );
                processingNode.AddChild(new FunctionMenuListNode(h0));
            }

            result.AddChild(processingNode);


            // The path-events leaf is added only when this option is set, and it always comes last
            // under the root.
            if (Options.Options.HasPathEvents)
            {
                result.AddChild(new FunctionMenuListNode(
                    new SoftKeyFunctionMenuItem("Path Event Controls", "SelectPathEvents",
                    AssignerRegularity.Regularity_BusPreComp, 0, 0, AssignerFunctionLocation.SCREEN_ONLY,
                    false
                    )));
            }

            return result;
        }
    }
}

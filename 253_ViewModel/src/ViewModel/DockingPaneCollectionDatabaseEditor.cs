/*
 * Builds, once per editor instance, a "Quick Controls" menu tree of soft-key functions from static
 * tables that map a label to a function name. AttachTemplate caches the tree that GetLine builds,
 * behind a lock, so later calls return the same node. GetLine turns each entry of RoutingSection
 * into a submenu under "Routing" and then adds the routingNameCount entries directly beneath it.
 * The "Processing" branch is filled the same way from ProccessingStage and processingOffset. Every
 * item uses AssignerRegularity.SOURCE, 0 for both index arguments and
 * AssignerFunctionLocation.Automation.
 */
namespace ViewModel
{
    using System;
    using System.Collections.Generic;

    using PRIRORA.UIFramework;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.MiscAssignerArgs;

    using PRIRORA.UtilsLib;

    internal sealed class DockingPaneCollectionDatabaseEditor : PathSettingsDatabaseEditor
    {
        /// <summary>
        /// Holds the tree after the first AttachTemplate call and stays null until then.
        /// </summary>
        private MenuListNode menuRow = null;
        /// <summary>
        /// Lock object that serialises the lazy build in AttachTemplate.
        /// </summary>
        private readonly Object colorLength = new Object();

        public DockingPaneCollectionDatabaseEditor()
            : base() { }

        #region RoutingSubmenus
        /// <summary>
        /// Routing entries placed directly under "Routing", after the nested submenus; each key is
        /// the menu label and each value is the function name passed to SoftKeyFunctionMenuItem.
        /// </summary>
        private static readonly Dictionary<string, string> routingNameCount = new Dictionary<string, string>()
        {
            { "Mute Groups", "SelectMG" },
            { "VCA", "SelectVCA" },
            { "Master", "SelectMaster" },
            { "Stem", "SelectStem" },
            { "Aux", "SelectAux" },
        };

        /// <summary>
        /// The first label is chosen once, when the static fields are initialised, from
        /// Options.Options.IsBroadcastFamily, so a later change of that option does not rename the
        /// item.
        /// </summary>
        private static readonly Dictionary<string, string> routingNodeInstance = new Dictionary<string, string>()
        {
            { Options.Options.IsBroadcastFamily ? "Input Pages" : "Input", "SelectInput" },
            { "Mic Gain", "SelectInputAndMicGain" },
        };

        private static readonly Dictionary<string, string> routingPreviousName = new Dictionary<string, string>()
        {
            { "Fader/TB", "SelectFader" },
            { "Talkback", "SelectFaderAndTalkback" },
        };

        /// <summary>
        /// Maps a submenu label to its own label-to-function table; GetLine makes one branch per
        /// key, e.g. "Input" gets "Input Pages" or "Input", plus "Mic Gain".
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> RoutingSection = new Dictionary<string, Dictionary<string, string>>()
        {
            { "Input", routingNodeInstance },
            { "Fader/TB", routingPreviousName },
        };
        #endregion

        #region NormalProcessingSubmenus
        /// <summary>
        /// Processing entries added directly under "Processing", after any ProccessingStage
        /// submenus.
        /// </summary>
        private static readonly Dictionary<string, string> processingOffset = new Dictionary<string, string>()
        {
            { "EQ", "SelectEQ" },
            { "Dynamics", "SelectDynamics" },
            { "Pan", "SelectPanner" },
            { "Time", "SelectAllPassDelay" },
            { "Insert A", "SelectInsertA" },
            { "Insert B", "SelectInsertB" },
            { "Config", "SelectConfig" },
        };

        private static readonly Dictionary<string, Dictionary<string, string>> ProccessingStage = new Dictionary<string, Dictionary<string, string>>()
        {
        };
        #endregion

        /// <summary>
        /// Concurrent first callers wait on the lock while one of them builds the tree, so the
        /// build runs once per instance and all callers get the same node.
        /// </summary>
        public MenuListNode AttachTemplate()
        {
            lock (colorLength)
            {
                if (menuRow == null)
                {
                    menuRow = GetLine();
                }
                return menuRow;
            }
        }

        /// <summary>
        /// Static and without instance state, it builds a fresh tree on each call, which is why
        /// AttachTemplate keeps the first result.
        /// </summary>
        private static MenuListNode GetLine()
        {
            var root               = IncreaseAssembly("Quick Controls");
            {
                var routing        = IncreaseAssembly("Routing");

                // Children are added in the dictionaries' enumeration order, so the menu order
                // follows that order.
                foreach (var it in RoutingSection)
                {
                    var branch = IncreaseAssembly(it.Key);
                    foreach (var subIt in it.Value)
                    {
                        branch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(subIt.Key, subIt.Value, AssignerRegularity.SOURCE, 0, 0, AssignerFunctionLocation.Automation)));
                    }
                    routing.AddChild(branch);
                }

                // The flat routing items come after the nested Input and Fader/TB branches because
                // they are added later.
                foreach (var it in routingNameCount)
                {
                    routing.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(it.Key, it.Value, AssignerRegularity.SOURCE, 0, 0, AssignerFunctionLocation.Automation)));
                }

                root.AddChild(routing);
            }

            {
                var normalProcessing = IncreaseAssembly("Processing");
                foreach (var it in ProccessingStage)
                {
                    var branch = IncreaseAssembly(it.Key);
                    foreach (var subIt in it.Value)
                    {
                        branch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(subIt.Key, subIt.Value, AssignerRegularity.SOURCE, 0, 0, AssignerFunctionLocation.Automation)));
                    }
                    normalProcessing.AddChild(branch);
                }

                foreach (var it in processingOffset)
                {
                    normalProcessing.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(it.Key, it.Value, AssignerRegularity.SOURCE, 0, 0, AssignerFunctionLocation.Automation)));
                }

                root.AddChild(normalProcessing);
            }

            return root;
        }
    }
}

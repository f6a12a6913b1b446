/*
 * Builds a tree rooted at "Path Live" for each menu type and keeps each built tree in a dictionary
 * keyed by that type. ViewBuilder looks the type up under a lock. On a miss it calls EnableIcon
 * and stores the result, so each type is built once and every later call returns the same root.
 * EnableIcon walks three regularities, each paired with a display name, and for every regular
 * index adds a branch with a Tx Mode group. A Mic Live group is added only when the default menu
 * type is requested.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.NetworkTypes;

namespace ViewModel
{
    /// <summary>
    /// Builds and caches the Path Live menu content for each menu type
    /// </summary>
    internal sealed class ToolboxSettingsConditionInfo : SelectionEventArgsConditionInfo
    {
        /// <summary>
        /// Contains the menulist content based on which MenuList is selected
        /// </summary>
        private readonly Dictionary<MenuListsManager.EventMenuType, MenuListNode> reasonSet =
            new Dictionary<MenuListsManager.EventMenuType, MenuListNode>();

        /// <summary>
        /// Sync object for writing to menu
        /// </summary>
        private readonly object currentCaption = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolboxSettingsConditionInfo"/> class.
        /// </summary>
        public ToolboxSettingsConditionInfo()
        {
        }

        /// <summary>
        /// Tries to get the menulist content
        /// </summary>
        /// <param name="activeManager">
        /// What menu type is active
        /// </param>
        /// <returns>
        /// PRIRORA2 menu content to be displayed
        /// </returns>
        public MenuListNode ViewBuilder(
            MenuListsManager.EventMenuType activeManager)
        {
            MenuListNode rootMenu;
            // One lock guards both the lookup and the insertion, and the build runs inside it.
            // Concurrent first requests for the same type therefore build only one tree, and
            // requests for other types wait in the meantime.
            lock (this.currentCaption)
            {
                if (!this.reasonSet.TryGetValue(
                    activeManager, out rootMenu))
                {
                    // On a cache miss, the tree is built for this type and stored. The next call
                    // with the same type then finds it through TryGetValue.
                    rootMenu = EnableIcon(activeManager);
                    this.reasonSet[activeManager] = rootMenu;
                }
            }

            // This returns the cached instance, so all callers share one tree per menu type.
            return rootMenu;
        }

        /// <summary>
        /// Deploys the menu Table for the Console Menu
        /// </summary>
        /// <param name="activeManager">
        /// What menu type is active
        /// </param>
        /// <return>
        /// The <see cref="MenuListNode"/>
        /// </return>
        private MenuListNode EnableIcon(
            MenuListsManager.EventMenuType activeManager)
        {
                #region Radii

            var pathLiveContainer =
                SelectionEventArgsConditionInfo.UnregisterRegistry(
                    "Path Live");
            // This maps each regularity to the name used in its branch labels. These three pairs
            // are the only sources of branches under the "Path Live" root.
            var regularityNeutrality =
                new Dictionary<AssignerRegularity, string>
                {
                    {
                        AssignerRegularity.PathLiveGlobal,
                        "Path Live Global"
                        },
                    {
                        AssignerRegularity.StudioMute,
                        "Studio"
                    },
                    {
                        AssignerRegularity.ControlMonitorMute,
                        "Control Monitor"
                    },
                    };

            foreach (var regPair in regularityNeutrality)
            {
                var radial = regPair.Key;
                string radius = regPair.Value; 

                foreach (var index in radial.AllRegulars())
                {
                    // The index suffix is added only when the regularity has more than one
                    // regular. For example, a name "Studio" with one regular stays "Studio"; with
                    // three regulars, index 2 gives "Studio 2".
                    var condition = radius +
                        (radial.NumRegulars() > 1 ? " " + index : string.Empty);

                    var pathLive = SelectionEventArgsConditionInfo.UnregisterRegistry(condition);

                    var txMode =
                        SelectionEventArgsConditionInfo.UnregisterRegistry(
                            "Tx Mode");
                    // Each Tx Mode item gets a last argument built from the branch label, for
                    // example "Studio 2: Tx Mode On Air". The short display labels carry no branch
                    // label, but this string does.
                    var strPrefix = condition + ": Tx Mode ";
                    // Every item in this method uses AssignerFunctionLocation.Scribble and passes
                    // null for the two arguments before the prefixed string.
                    var txOff = new SoftKeyFunctionMenuItem("Off", "TransmissionModeOff", radial, index, 0, AssignerFunctionLocation.Scribble, false, null, null, strPrefix + "Off");
                    txMode.AddChild(new FunctionMenuListNode(txOff));
                    var txRehearsal = new SoftKeyFunctionMenuItem("Rehearsal", "TransmissionModeRehearsal", radial, index, 0, AssignerFunctionLocation.Scribble, false, null, null, strPrefix + "Rehearsal");
                    txMode.AddChild(new FunctionMenuListNode(txRehearsal));
                    var txOnAir = new SoftKeyFunctionMenuItem("On Air", "TransmissionModeOnAir", radial, index, 0, AssignerFunctionLocation.Scribble, false, null, null, strPrefix + "On Air");
                    txMode.AddChild(new FunctionMenuListNode(txOnAir));
                    pathLive.AddChild(txMode);

                    // The Mic Live group is added only when the requested type equals the enum's
                    // default (zero) value. For any other type, each branch holds Tx Mode alone,
                    // which is why the trees differ and are cached per type.
                    if (activeManager == default(MenuListsManager.EventMenuType))
                    {
                        var micLive =
                            SelectionEventArgsConditionInfo.UnregisterRegistry(
                                "Mic Live");
                        var pathLiveOnly = new SoftKeyFunctionMenuItem("Mic Live", "PathLive", radial, index, 0, AssignerFunctionLocation.Scribble, false, null, null, condition + ": Mic Live");
                        micLive.AddChild(
                            new FunctionMenuListNode(pathLiveOnly));

                        // The combined items use a prefix of their own, for example "Studio:
                        // Live&Tx Mode Rehearsal". The plain Mic Live item instead uses the branch
                        // label followed by ": Mic Live".
                        var strLivePrefix = condition + ": Live&Tx Mode ";
                        var liveAndTxOff = new SoftKeyFunctionMenuItem("Live & Off", "PathLiveAndTransmissionModeOff", radial, index, 0, AssignerFunctionLocation.Scribble, false, null, null, strLivePrefix + "Off");
                        micLive.AddChild(
                            new FunctionMenuListNode(liveAndTxOff));
                        var liveAndTxRehearsal = new SoftKeyFunctionMenuItem(
                            "Live & Rehearsal", "PathLiveAndTransmissionModeRehearsal", radial, index, 0, AssignerFunctionLocation.Scribble, false, null, null, strLivePrefix + "Rehearsal");
                        micLive.AddChild(
                            new FunctionMenuListNode(liveAndTxRehearsal));
                        var liveAndTxOnAir = new SoftKeyFunctionMenuItem(
                            "Live & On Air", "PathLiveAndTransmissionModeOnAir", radial, index, 0, AssignerFunctionLocation.Scribble, false, null, null, strLivePrefix + "On Air");
                        micLive.AddChild(
                            new FunctionMenuListNode(liveAndTxOnAir));
                        pathLive.AddChild(micLive);
                    }

                    // Each branch joins the shared root after its groups are attached. The root
                    // ends with one child per regular across all three regularities.
                    pathLiveContainer.AddChild(pathLive);
                }
            }

            #endregion
            return pathLiveContainer;
        }
    }
}

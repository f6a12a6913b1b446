/*
 * Builds "Path Live" menu trees and keeps one per event menu type, using the same locked
 * lookup-or-build pattern as the automation list. UncheckConfig maps three assigner regularities
 * to display names. It adds one channel submenu for each value returned by AllRegulars. Every
 * channel gets a Tx Mode submenu with Off, Rehearsal and On Air. Source menus also get a Mic Live
 * submenu with combined live-and-transmission items.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    sealed class PathLiveMenuList : PathSettingsDatabaseEditor
    {
        /// <summary>
        /// Maps each event menu type to its built tree; it is accessed only while uriAvailable is
        /// held.
        /// </summary>
        private readonly Dictionary<MenuListsManager.EventMenuType, MenuListNode> previousSyncObject = new Dictionary<MenuListsManager.EventMenuType, MenuListNode>();
        private readonly object uriAvailable = new object();

        public PathLiveMenuList()
        {
        }

        /// <summary>
        /// Returns the cached tree, building it inside the lock on first request; every caller for
        /// a type shares the same node.
        /// </summary>
        public MenuListNode GetPathLiveBranch(MenuListsManager.EventMenuType outputID)
        {
            MenuListNode e;
            lock (uriAvailable)
            {
                if (!previousSyncObject.TryGetValue(outputID, out e))
                {
                    e = UncheckConfig(outputID);
                    previousSyncObject[outputID] = e;
                }
            }
            return e;
        }

        private MenuListNode UncheckConfig(MenuListsManager.EventMenuType outputID)
        {
            MenuListNode pathLiveMenu = IncreaseAssembly("Path Live");

            // Each regularity's value is the base label for its channel submenus.
            var regulars = new Dictionary<AssignerRegularity, string>();
            regulars.Add(AssignerRegularity.PerConsole, "Path Live Global");
            regulars.Add(AssignerRegularity.PerStudioMonitor, "Studio");
            regulars.Add(AssignerRegularity.PerMonitorSection, "Control Monitor");

            foreach (var numberLive in regulars)
            {
                AssignerRegularity regularity = numberLive.Key;
                string name = numberLive.Value;
                foreach (var channel in regularity.AllRegulars())
                {
                    // A channel number is appended only when the regularity has more than one
                    // channel; for example, channel 2 of the studios gives "Studio 2", while a
                    // single console gives just "Path Live Global".
                    string pathName = name + (regularity.NumRegulars() > 1 ? " " + channel : string.Empty);
                    MenuListNode channelMenu = IncreaseAssembly(pathName);

                    MenuListNode txModeMenu = IncreaseAssembly("Tx Mode");
                    // Long text prefix, giving for example "Studio 2: Tx Mode On Air".
                    string t = pathName + ": Tx Mode ";
                    // These items pass the loop's regularity and channel rather than the fixed
                    // per-console zeros used by the automation items.
                    var txModeOffMenuItem = new SoftKeyFunctionMenuItem("Off", "TransmissionModeOff", regularity, channel, 0, AssignerFunctionLocation.AudioServer, false, null, null, t + "Off");
                    txModeMenu.AddChild(new FunctionMenuListNode(txModeOffMenuItem));
                    var txModeRehearsalMenuItem = new SoftKeyFunctionMenuItem("Rehearsal", "TransmissionModeRehearsal", regularity, channel, 0, AssignerFunctionLocation.AudioServer, false, null, null, t + "Rehearsal");
                    txModeMenu.AddChild(new FunctionMenuListNode(txModeRehearsalMenuItem));
                    var txModeOnAirMenuItem = new SoftKeyFunctionMenuItem("On Air", "TransmissionModeOnAir", regularity, channel, 0, AssignerFunctionLocation.AudioServer, false, null, null, t + "On Air");
                    txModeMenu.AddChild(new FunctionMenuListNode(txModeOnAirMenuItem));
                    channelMenu.AddChild(txModeMenu);

                    // Only source menus get the Mic Live submenu; destination menus end up with
                    // just Tx Mode under each channel.
                    if (outputID == MenuListsManager.EventMenuType.EventSource)
                    {
                        MenuListNode pathLiveLoadMenu = IncreaseAssembly("Mic Live");
                        var pathLiveMenuItem = new SoftKeyFunctionMenuItem("Mic Live", "PathLive", regularity, channel, 0, AssignerFunctionLocation.AudioServer, false, null, null, pathName + ": Mic Live");
                        pathLiveLoadMenu.AddChild(new FunctionMenuListNode(pathLiveMenuItem));

                        // Long text for the combined items, for example "Studio 2: Live&Tx Mode
                        // Rehearsal".
                        string l = pathName + ": Live&Tx Mode ";
                        var liveOffTxModeOffMenuItem = new SoftKeyFunctionMenuItem("Live & Off", "PathLiveAndTransmissionModeOff", regularity, channel, 0, AssignerFunctionLocation.AudioServer, false, null, null, l + "Off");
                        pathLiveLoadMenu.AddChild(new FunctionMenuListNode(liveOffTxModeOffMenuItem));
                        var liveRehearsalTxModeRehearsalMenuItem = new SoftKeyFunctionMenuItem("Live & Rehearsal", "PathLiveAndTransmissionModeRehearsal", regularity, channel, 0, AssignerFunctionLocation.AudioServer, false, null, null, l + "Rehearsal");
                        pathLiveLoadMenu.AddChild(new FunctionMenuListNode(liveRehearsalTxModeRehearsalMenuItem));
                        var liveOnAirTxModeOnAirMenuItem = new SoftKeyFunctionMenuItem("Live & On Air", "PathLiveAndTransmissionModeOnAir", regularity, channel, 0, AssignerFunctionLocation.AudioServer, false, null, null, l + "On Air");
                        pathLiveLoadMenu.AddChild(new FunctionMenuListNode(liveOnAirTxModeOnAirMenuItem));
                        channelMenu.AddChild(pathLiveLoadMenu);
                    }
                    pathLiveMenu.AddChild(channelMenu);
                }
            }
            return pathLiveMenu;
        }
    }
}

using System.Collections.Generic;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    /// <summary>
    /// Caches one Path Live menu tree per event menu type; the trees are built on first request and
    /// reused for the lifetime of the builder.
    /// </summary>
    internal sealed class PathLiveMenuBuilder : MenuBuilder
    {
        private readonly Dictionary<MenuListsManager.EventMenuType, MenuListNode> menusByType =
            new Dictionary<MenuListsManager.EventMenuType, MenuListNode>();

        private readonly object menusLock = new object();

        public PathLiveMenuBuilder()
        {
        }

        public MenuListNode GetMenu(MenuListsManager.EventMenuType menuType)
        {
            MenuListNode menu;
            // The lock makes the check-and-build atomic, so concurrent callers for the same type
            // get the same tree and BuildMenu runs at most once per type.
            lock (menusLock)
            {
                if (!menusByType.TryGetValue(menuType, out menu))
                {
                    menu = BuildMenu(menuType);
                    menusByType[menuType] = menu;
                }
            }
            return menu;
        }

        private MenuListNode BuildMenu(MenuListsManager.EventMenuType menuType)
        {
            MenuListNode panMenu = CreateFolder("Path Live");

            // Each entry gives one group of scan folders; the folders appear in the order the
            // dictionary enumerates these three entries.
            var scans = new Dictionary<AssignerRegularity, string>
                            {
                                { AssignerRegularity.Rack, "Path Live Global"},
                                { AssignerRegularity.AnyControlMonitor, "Studio" },
                                { AssignerRegularity.ControlMonitor, "Control Monitor" }
                            };

            foreach (var scan in scans)
            {
                var regularity = scan.Key;
                var scanName = scan.Value;

                foreach (var localRegular in regularity.AllRegulars())
                {
                    // The regular number is appended only when the regularity has more than one
                    // regular, e.g. "Control Monitor 2", while a single rack stays plain "Path
                    // Live Global".
                    var scanInstance = scanName + (regularity.NumRegulars() > 1 ? " " + localRegular : string.Empty);

                    var index = CreateFolder(scanInstance);

                    {
                        var transmissionMode = CreateFolder("Tx Mode");

                        // The trailing space lets each item append its mode, giving descriptions
                        // such as "Studio 1: Tx Mode On Air".
                        var localScanInstance = scanInstance + ": Tx Mode ";

                        // Off
                        {
                            var item = new SoftKeyFunctionMenuItem("Off", "TransmissionModeOff", regularity, localRegular, 0,
                                AssignerFunctionLocation.MainPanel, false, interactionComponentDescription: localScanInstance + "Off");
                            transmissionMode.AddChild(new FunctionMenuListNode(item));
                        }

                        // Rehearsal
                        {
                            var item = new SoftKeyFunctionMenuItem("Rehearsal", "TransmissionModeRehearsal", regularity, localRegular, 0,
                                AssignerFunctionLocation.MainPanel, false, interactionComponentDescription: localScanInstance + "Rehearsal");
                            transmissionMode.AddChild(new FunctionMenuListNode(item));
                        }

                        // On Air
                        {
                            var item = new SoftKeyFunctionMenuItem("On Air", "TransmissionModeOnAir", regularity, localRegular, 0,
                                AssignerFunctionLocation.MainPanel, false, interactionComponentDescription: localScanInstance + "On Air");
                            transmissionMode.AddChild(new FunctionMenuListNode(item));
                        }
                        index.AddChild(transmissionMode);
                    }

                    // Only the PglNum menu type gets the Mic Live folder; every other type offers
                    // transmission-mode items alone.
                    if (menuType == MenuListsManager.EventMenuType.PglNum)
                    {
                        var pathLive = CreateFolder("Mic Live");

                        // Live
                        {
                            var item = new SoftKeyFunctionMenuItem("Mic Live", "PathLive", regularity, localRegular, 0,
                                AssignerFunctionLocation.MainPanel, false, interactionComponentDescription: scanInstance + ": Mic Live");
                            pathLive.AddChild(new FunctionMenuListNode(item));
                        }

                        // This redeclares localScanInstance in a sibling block, so the combined
                        // items read "<scan>: Live&Tx Mode Off" and so on.
                        var localScanInstance = scanInstance + ": Live&Tx Mode ";

                        // Live & Off
                        {
                            var item = new SoftKeyFunctionMenuItem("Live & Off", "PathLiveAndTransmissionModeOff", regularity,
                                localRegular, 0, AssignerFunctionLocation.MainPanel, false,
                                interactionComponentDescription: localScanInstance + "Off");
                            pathLive.AddChild(new FunctionMenuListNode(item));
                        }

                        // Live & Rehearsal
                        {
                            var item = new SoftKeyFunctionMenuItem("Live & Rehearsal", "PathLiveAndTransmissionModeRehearsal",
                                regularity, localRegular, 0, AssignerFunctionLocation.MainPanel, false, interactionComponentDescription: localScanInstance + "Rehearsal");
                            pathLive.AddChild(new FunctionMenuListNode(item));
                        }

                        // Live & On Air
                        {
                            var item = new SoftKeyFunctionMenuItem("Live & On Air", "PathLiveAndTransmissionModeOnAir", regularity,
                                localRegular, 0, AssignerFunctionLocation.MainPanel, false, interactionComponentDescription: localScanInstance + "On Air");
                            pathLive.AddChild(new FunctionMenuListNode(item));
                        }

                        index.AddChild(pathLive);
                    }

                    panMenu.AddChild(index);
                }
            }

            return panMenu;
        }

    }
}

/*
 * Builds the "Path Functions" soft-key menu tree, with one submenu per path regularity and one
 * item group per visible path. A static constructor picks the regularity lists from the system
 * options. TestEditor then runs AddRegularityMenus with a PathItemBuilder delegate for each list.
 * BuildRegularityMenu calls that delegate once with a null parent to ask whether the regularity
 * applies at all, and then once per visible path to add that path's items. Path labels come from
 * PathLabelsMonitor, or from the display number when no label is known.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    internal sealed class DiskLoaderGroupAttribute : PageInvokerGroupAttribute
    {
        public DiskLoaderGroupAttribute()
        {
        }

        /// <summary>
        /// Doubles as a probe and a builder. With a null parent it only reports whether the
        /// regularity gets items. With a real parent it also adds that path's items under it.
        /// </summary>
        private delegate bool PathItemBuilder(MenuListNode parentNode,
            AssignerRegularity regularity, int regular, string pathLabel);

        /// <summary>
        /// The same value 12 appears twice: cast to an AssignerRegularity in the path-select list,
        /// and passed to FragmentNodeItems when a regularity menu is finished.
        /// </summary>
        public const int lockList = 12;

        /// <summary>
        /// Regularities shown under "Path Select", in menu order. Filled once by the static
        /// constructor.
        /// </summary>
        private static readonly AssignerRegularity[] pathSelectRegularities;
        /// <summary>
        /// Regularities shown under "Input Select", or directly under the root on non-live systems.
        /// </summary>
        private static readonly AssignerRegularity[] inputSelectRegularities;

        /// <summary>
        /// Guards menu building. TestEditor holds it while BuildRegularityMenu takes it again on
        /// the same thread, which works because C# locks are reentrant.
        /// </summary>
        private readonly object menuLock = new object();

        static DiskLoaderGroupAttribute()
        {
            // The base list depends on dry-path support. The optional regularities below are then
            // appended in a fixed order, so they always come after the base entries.
            List<AssignerRegularity> regularities;
            if (!Options.Options.HasDryPaths)
            {
                regularities = new List<AssignerRegularity>()
                {
                    AssignerRegularity.LocalAnalogIns, AssignerRegularity.Buses,
                    AssignerRegularity.MadiIns, (AssignerRegularity)lockList
                };
            }
            else
            {
                regularities = new List<AssignerRegularity>()
                {
                    AssignerRegularity.LocalAnalogIns, AssignerRegularity.DryInputs,
                    AssignerRegularity.Buses, AssignerRegularity.StudioFxReceiveBusPaths,
                    AssignerRegularity.MadiIns, AssignerRegularity.CascadePortIns,
                    (AssignerRegularity)lockList, AssignerRegularity.CascadePortRehearse
                };
            }

            var array = regularities;

            if (Options.Options.HasMatrices)
            {
                array.Add(AssignerRegularity.GeneralMatrixOuts);
            }

            if (Options.Options.HasTalkbackPaths)
            {
                array.Add(AssignerRegularity.GlobalTalkback);
            }

            if (Options.Options.HasSoloBussesAndChans)
            {
                array.Add(AssignerRegularity.StudioFxSendBusPaths);
            }

            if (Options.Options.HasTrackBusPaths)
            {
                array.Add(AssignerRegularity.SystemMonitorBusPaths);
            }

            if (Options.Options.HasMixMinusPaths)
            {
                array.Add(AssignerRegularity.MixMinusPaths);
            }

            pathSelectRegularities = array.ToArray();

            // With dry paths the result is [LocalAnalogIns, DryInputs], otherwise just
            // [LocalAnalogIns].
            inputSelectRegularities = Options.Options.HasDryPaths
                ? new[]
                {
                    AssignerRegularity.LocalAnalogIns, AssignerRegularity.DryInputs
                }
                : new[]
                {
                    AssignerRegularity.LocalAnalogIns
                };
        }

        public void LoadDomain()
        {
            // Union drops duplicates, so LocalAnalogIns, which both lists contain, is registered
            // once.
            PathLabelsMonitor.MonitorRegularities(pathSelectRegularities.Union(inputSelectRegularities));
        }

        private string GetPathLabel(AssignerRegularity regularity, int regular, int displayNumber)
        {
            // Falls back to the display number in invariant culture. For example, path 3 with no
            // label becomes "3".
            return PathLabelsMonitor.GetPathLabel(regularity, regular) ??
                   displayNumber.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// On live systems the root gets two children, "Input Select" and "Path Select". On other
        /// systems the input items go straight under the root and there is no path-select menu.
        /// </summary>
        public MenuListNode TestEditor()
        {
            var rootNode = ExtractAction("Path Functions");

            MenuListNode source;
            MenuListNode pathSelectNode = null;
            if (Options.Options.IsLiveFamily)
            {
                source = ExtractAction("Input Select");
                rootNode.AddChild(source);
                pathSelectNode = ExtractAction("Path Select");
                rootNode.AddChild(pathSelectNode);
            }
            else
            {
                source = rootNode;
            }

            lock (menuLock)
            {
                AddRegularityMenus(source, inputSelectRegularities,
                    BuildInputSelectItems);

                if (Options.Options.IsLiveFamily)
                {
                    AddRegularityMenus(pathSelectNode, pathSelectRegularities,
                        BuildPathSelectItem);
                }

                return rootNode;
            }
        }

        private void AddRegularityMenus(MenuListNode parentNode, AssignerRegularity[] regularities, PathItemBuilder itemBuilder)
        {
            foreach (var regularity in regularities)
            {
                var menuItem = BuildRegularityMenu(regularity, itemBuilder);

                // A regularity whose builder declines returns null. One whose builder added
                // nothing has no children. Neither case is attached, so no empty submenus appear.
                if (menuItem != null && menuItem.ReadOnlyChildren.Count > 0)
                {
                    parentNode.AddChild(menuItem);
                }
            }
        }

        /// <summary>
        /// Returns null when the builder declines the regularity. Otherwise returns a node holding
        /// one builder call's worth of items for each visible path.
        /// </summary>
        private MenuListNode BuildRegularityMenu(AssignerRegularity regularity, PathItemBuilder itemBuilder)
        {
            lock (menuLock)
            {
                // This is the probe call: no parent, no path, no label. Nothing is added, and only
                // the returned flag matters.
                if (!itemBuilder(null, regularity, 0, null))
                {
                    return null;
                }

                var menuListNode = ExtractAction(regularity.LongLabel());

                var nonContigMap = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
                var nonContigDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);

                // Visible display numbers can have gaps, so each one is mapped to its regular
                // number. For example, if the visible list is [1, 3] and the map sends 3 to 5,
                // then the second pass builds items for regular 5 with the label for 5, or "3" if
                // there is none.
                for (var pathIndex = 1; pathIndex <= nonContigDisplayNumbers.Count; pathIndex++)
                {
                    var visibleDisplayNum = nonContigDisplayNumbers[pathIndex - 1];
                    var regularNumber = nonContigMap[visibleDisplayNum];

                    var pathLabel = GetPathLabel(regularity, regularNumber, visibleDisplayNum);

                    itemBuilder(menuListNode, regularity, regularNumber, pathLabel);
                }

                return menuListNode.FragmentNodeItems(lockList);
            }
        }

        /// <summary>
        /// Broadcast is checked before live, so a system reporting both gets broadcast items. A
        /// system reporting neither trips the assert and returns false, which suppresses the whole
        /// regularity menu.
        /// </summary>
        private bool BuildInputSelectItems(MenuListNode parentNode, AssignerRegularity regularity,
            int regular, string pathLabel)
        {
            if (Options.Options.IsBroadcastFamily)
            {
                return BuildBroadcastItems(parentNode, regularity, regular, pathLabel);
            }

            if (Options.Options.IsLiveFamily)
            {
                return BuildLiveItems(parentNode, regularity, regular, pathLabel);
            }

            PriroraAssert.Assert(false, "Don't know how to build per-path path function menu items for this system");
            return false;
        }

        private bool BuildBroadcastItems(MenuListNode parentNode, AssignerRegularity regularity,
            int regular, string pathLabel)
        {
            // Only regularities with tone/ident/talkback injection get items. This same check
            // answers the null-parent probe.
            if (!PathRegularityConfig.HasToneIdTbInject(regularity))
            {
                return false;
            }

            if (parentNode != null)
            {
                // Each path gets its own node named by its label, holding Talkback, Ident and Tone
                // items, all bound to this regularity and regular number.
                var pathNode = ExtractAction(pathLabel);
                var talkbackItem = new SoftKeyFunctionMenuItem("Talkback", "Momentary.Talkback", regularity,
                    regular, 0, AssignerFunctionLocation.StoreAndRecallScenes, true, pathLabel);
                pathNode.AddChild(new FunctionMenuListNode(talkbackItem));
                var identItem = new SoftKeyFunctionMenuItem("Ident", "Ident", regularity, regular, 0,
                    AssignerFunctionLocation.StoreAndRecallScenes, true, pathLabel);
                pathNode.AddChild(new FunctionMenuListNode(identItem));
                var toneItem = new SoftKeyFunctionMenuItem("Tone", "Tone", regularity, regular, 0,
                    AssignerFunctionLocation.StoreAndRecallScenes, true, pathLabel);
                pathNode.AddChild(new FunctionMenuListNode(toneItem));
                parentNode.AddChild(pathNode);
            }

            return true;
        }

        private bool BuildLiveItems(MenuListNode parentNode, AssignerRegularity regularity,
            int regular, string pathLabel)
        {
            // Only regularities with A/B inputs qualify. Each qualifying path gets a node with
            // Input A, Input B and Input B Toggle items.
            if (!PathRegularityConfig.HasIntercancellingABInputs(regularity))
            {
                return false;
            }

            if (parentNode != null)
            {
                var menuItems = ExtractAction(pathLabel);
                var sourceMenuItem
                    = new SoftKeyFunctionMenuItem("Input A", "PressHold.SourceAIn", regularity, regular, 0,
                        AssignerFunctionLocation.StoreAndRecallScenes, true, pathLabel);
                menuItems.AddChild(new FunctionMenuListNode(sourceMenuItem));
                var sourceBMenuItem
                    = new SoftKeyFunctionMenuItem("Input B", "PressHold.SourceBIn", regularity, regular, 0,
                        AssignerFunctionLocation.StoreAndRecallScenes, true, pathLabel);
                menuItems.AddChild(new FunctionMenuListNode(sourceBMenuItem));
                var sourceBToggleMenuItem
                    = new SoftKeyFunctionMenuItem("Input B Toggle", "PressHold.SourceBInToggle", regularity,
                        regular, 0, AssignerFunctionLocation.StoreAndRecallScenes, true, pathLabel);
                menuItems.AddChild(new FunctionMenuListNode(sourceBToggleMenuItem));
                parentNode.AddChild(menuItems);
            }

            return true;
        }

        /// <summary>
        /// Always returns true, so every path-select regularity passes the probe. Its menu is
        /// dropped only when it has no visible paths. Each path becomes a single item, not a nested
        /// node.
        /// </summary>
        private bool BuildPathSelectItem(MenuListNode parentNode, AssignerRegularity regularity,
            int regular, string pathLabel)
        {
            if (parentNode != null)
            {
                var menuItem =
                    new SoftKeyFunctionMenuItem(pathLabel, "Follow.IsMasterSelectedPath", regularity, regular, 0,
                        AssignerFunctionLocation.PathSelect, true, pathLabel);
                parentNode.AddChild(new FunctionMenuListNode(menuItem));
            }

            return true;
        }
    }
}

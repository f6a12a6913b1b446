/*
 * Builds the soft-key menu trees and route-name assigner controls for a console UI. Most site
 * classes take a titled branch from DeviceTableToolboxSite.ToggleDomain and add
 * FunctionMenuListNode leaves, each wrapping a SoftKeyFunctionMenuItem built from a display name,
 * a function-name string, a regularity, a regular number, user data and the Preview location;
 * Options flags decide which leaves exist. The KVM and status sites build their branch once, under
 * a lock, on first read and then return the cached node. The path fader site fixes its regularity
 * list once in a static constructor; OrderDevice must run before SortPath returns anything,
 * because SortPath only reads the nodes that OrderDevice stored. ConfigTableToolboxSite splits two
 * arrays of route-name view models into input and output slices, and ChangeVector turns each slice
 * pair into consecutively indexed assigner controls.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace ViewModel
{
    /// <summary>
    /// Redundancy switching soft key menu.
    /// </summary>
    internal class SelectionLayoutToolboxSite : DeviceTableToolboxSite
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SelectionLayoutToolboxSite"/> class.
        /// </summary>
        public SelectionLayoutToolboxSite()
        { }

        /// <summary>
        /// Gets the redundancy switching category.
        /// </summary>
        /// <returns></returns>
        public static PRIRORA.UIFramework.MenuListNode AttachVector()
        {
            // Leaves are added only under the two Options flags. If neither flag is set, the
            // branch is returned with no children.
            var menuListNode = DeviceTableToolboxSite.ToggleDomain("Redundancy Switching");

            // The take and release items differ only in their function names. Both use regular
            // number 0, user data 0 and DspControl, so the function name alone tells them apart.
            if (Options.Options.SupportsBackupAudioServer)
            {
                menuListNode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Take Active Control", "PressHold.SwitchOn.DspConnectionPermitted", PRIRORA.NetworkTypes.AssignerRegularity.DspControl, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.Preview)));
                menuListNode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Release Active Control", "PressHold.SwitchOff.DspConnectionPermitted", PRIRORA.NetworkTypes.AssignerRegularity.DspControl, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.Preview)));
            }

            // This check is independent of the one above, so the branch can hold zero, one, two or
            // three items. When present, they always appear in the order take, release, switch.
            if (Options.Options.SupportsRedundantDsp)
            {
                menuListNode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Switch T-Engine", "PressHold.ToggleActiveDsp", PRIRORA.NetworkTypes.AssignerRegularity.DspControl, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.Preview)));
            }

            return menuListNode;
        }
    }

    /// <summary>
    /// Rehearse mode soft key menu.
    /// </summary>
    internal sealed class MethodQueueToolboxSite : DeviceTableToolboxSite
    {
        /// <summary>
        /// CreateItem uses this constant and itemLocation, so every item in the legacy branch
        /// shares one regularity and location. The non-legacy branch writes the same values inline.
        /// </summary>
        private const PRIRORA.NetworkTypes.AssignerRegularity itemRegularity = PRIRORA.NetworkTypes.AssignerRegularity.DspControl;
        private const PRIRORA.NetworkTypes.AssignerFunctionLocation itemLocation = PRIRORA.NetworkTypes.AssignerFunctionLocation.Preview;
        private const string rehearseEngagedFunction = "RecorderSlotRehearseEngaged";
        /// <summary>
        /// This count bounds both loops in PrintAspect, so either naming scheme gives 1 global item
        /// plus 8 group items, 9 children in all.
        /// </summary>
        private const int rehearseGroupCount = 8;

        /// <summary>
        /// Initializes a new instance of the <see cref="MethodQueueToolboxSite" /> class.
        /// </summary>
        public MethodQueueToolboxSite()
        { }

        /// <summary>
        /// Rehearse mode control soft key menu.
        /// </summary>
        /// <returns></returns>
        public static PRIRORA.UIFramework.MenuListNode PrintAspect()
        {
            var node = DeviceTableToolboxSite.ToggleDomain("Rehearse Mode");

            // The flag picks one of two addressing schemes. Legacy items share the single function
            // name RecorderSlotRehearseEngaged and differ by user data. Newer items carry the
            // group number inside the function name and have user data 0.
            if (Options.Options.HasLegacyRehearseModeNames)
            {
                node.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Global", "PressHold.GlobalRehearseMode", PRIRORA.NetworkTypes.AssignerRegularity.DspControl, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.Preview)));

                // Range(1, 8) yields slots 1 to 8, and CreateRecorderSlotItem maps each one in
                // order. For example, slot 3 becomes display name "3", with user data 3.
                foreach (var item in Enumerable.Range(1, rehearseGroupCount).Select(CreateRecorderSlotItem))
                {
                    node.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(item));
                }
            }
            else
            {
                node.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Global Reh Enabled", "PressHold.RehearseMode", PRIRORA.NetworkTypes.AssignerRegularity.DspControl, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.Preview)));

                for (var srcIndex = 1; srcIndex <= rehearseGroupCount; srcIndex++)
                {
                    // The label joins this name with the index. For srcIndex 3 the display reads
                    // "Reh Group 3: " followed by the monitor's name, and the function is
                    // PressHold.RehearseGroup3.
                    var rehearseModeGroupName = PRIRORA.ViewModel.Routing.RehearseModeGroupNamesMonitor.GetRehearseModeGroupName(srcIndex, 12);
                    node.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem($"Reh Group {srcIndex}: {rehearseModeGroupName}", $"PressHold.RehearseGroup{srcIndex}", PRIRORA.NetworkTypes.AssignerRegularity.DspControl, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.Preview)));
                }
            }

            PRIRORA.UtilsLib.PriroraAssert.Assert(node != null, "rehearseModeNode is null.");
            return node;
        }

        private static PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem CreateRecorderSlotItem(int slot)
        {
            // Invariant culture keeps the display text the same on every locale. The slot number
            // is also passed as user data, which is the only thing that tells the legacy group
            // items apart.
            return CreateItem(slot.ToString(System.Globalization.CultureInfo.InvariantCulture), MethodQueueToolboxSite.rehearseEngagedFunction, slot);
        }

        /// <summary>
        /// Both strings are asserted non-null before the item is built. The regular number is
        /// always 0, and userData defaults to 0 when it is omitted.
        /// </summary>
        private static PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem CreateItem(string displayName, string functionName, int userData = 0)
        {
            PRIRORA.UtilsLib.PriroraAssert.Assert(displayName != null, "displayName is null.");
            PRIRORA.UtilsLib.PriroraAssert.Assert(functionName != null, "functionName is null.");

            return new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(displayName, functionName, MethodQueueToolboxSite.itemRegularity, 0, userData, MethodQueueToolboxSite.itemLocation);
        }
    }
    
    /// <summary>
    /// Signal switcher controls soft key menu.
    /// </summary>
    internal class CommandSiteToolboxSite : DeviceTableToolboxSite
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommandSiteToolboxSite"/> class.
        /// </summary>
        public CommandSiteToolboxSite()
        { }

        /// <summary>
        /// Gets the signal switchers category.
        /// </summary>
        /// <returns></returns>
        public static PRIRORA.UIFramework.MenuListNode AttachVector()
        {
            // Each switcher returned by AllRegulars gets its own sub-branch under this node. If
            // the helper yields no switchers, the branch is returned empty.
            var signalSwitchersNode = DeviceTableToolboxSite.ToggleDomain("Signal Switchers");

            foreach (var switcher in PRIRORA.NetworkTypes.AssignerRegularityHelper.AllRegulars(PRIRORA.NetworkTypes.AssignerRegularity.SignalSwitcher))
            {
                // For switcher 2 this gives "Signal Switcher 2". That string is both the
                // sub-branch title and the trailing argument of the Input B item.
                var switcherName = "Signal Switcher " + switcher;
                var signalSwitcherControlsNode = DeviceTableToolboxSite.ToggleDomain(switcherName);

                // The switcher value goes in the regular-number position, so every sub-branch's
                // Input B item targets its own switcher while sharing one function name.
                signalSwitcherControlsNode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Input B", "PressHold.SignalSwitcherInputB", PRIRORA.NetworkTypes.AssignerRegularity.SignalSwitcher, switcher, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.Preview, false, switcherName)));

                signalSwitchersNode.AddChild(signalSwitcherControlsNode);
            }

            return signalSwitchersNode;
        }
    }
    
    /// <summary>
    /// MIDI reset soft key menu item.
    /// </summary>
    internal class StreamSerializerToolboxSite : DeviceTableToolboxSite
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StreamSerializerToolboxSite"/> class.
        /// </summary>
        public StreamSerializerToolboxSite()
        { }

        /// <summary>
        /// Gets the MIDI reset item.
        /// </summary>
        /// <returns></returns>
        public PRIRORA.UIFramework.MenuListNode ExtractBookmark()
        {
            // Unlike the lazily cached KVM and status branches, each call builds and returns a new
            // node.
            return new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("MIDI Event Reset", "MidiReset", PRIRORA.NetworkTypes.AssignerRegularity.DspControl, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.Preview));
        }
    }
    
    /// <summary>
    /// KVM soft key menus.
    /// </summary>
    internal sealed class SolutionSetToolboxSite : DeviceTableToolboxSite
    {
        /// <summary>
        /// The lock makes the null check and the build in KvmFunctionsBranch one atomic step. This
        /// way, concurrent first readers build the branch only once.
        /// </summary>
        private readonly object syncRoot = new object();
        /// <summary>
        /// The field stays null until the first read of KvmFunctionsBranch, and it is never reset
        /// afterwards.
        /// </summary>
        private PRIRORA.UIFramework.MenuListNode kvmFunctionsBranch;

        /// <summary>
        /// Initializes a new instance of the <see cref="SolutionSetToolboxSite"/> class.
        /// </summary>
        public SolutionSetToolboxSite()
        { }

        /// <summary>
        /// Gets the KVM functions branch, building it on first access.
        /// </summary>
        /// <returns></returns>
        public PRIRORA.UIFramework.MenuListNode KvmFunctionsBranch
        {
            get
            {
                lock (syncRoot)
                {
                    if (kvmFunctionsBranch == null)
                    {
                        // BuildKvmFunctionsBranch reads KvmFunctionsBranch again while this lock
                        // is held. That works because the lock is re-entrant on the same thread
                        // and the field is already set by then.
                        BuildKvmFunctionsBranch();
                    }

                    return kvmFunctionsBranch;
                }
            }
        }

        private PRIRORA.UIFramework.FunctionMenuListNode CreateCallNode(PRIRORA.NetworkTypes.AssignerRegularity regularity, int regularNumber, string source, string target, string displayName)
        {
            // The function name is assembled from source and target, so source "UserPc1" with
            // target "Left" gives "CallUserPc1ToLeft". The display name is passed twice, the
            // second time as the last argument.
            return new PRIRORA.UIFramework.FunctionMenuListNode(new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(displayName, "Call" + source + "To" + target, regularity, regularNumber, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.Preview, false, null, null, displayName));
        }

        /// <summary>
        /// Every user branch gets the same seven call items in a fixed order. All seven share the
        /// regularity and regular number given here.
        /// </summary>
        private PRIRORA.UIFramework.MenuListNode CreateUserNode(string userName, PRIRORA.NetworkTypes.AssignerRegularity regularity, int regularNumber)
        {
            var userNode = DeviceTableToolboxSite.ToggleDomain(userName);

            userNode.AddChild(CreateCallNode(regularity, regularNumber, "UserPc1", "Left", userName + ": PC1 to L"));
            userNode.AddChild(CreateCallNode(regularity, regularNumber, "UserPc1", "Right", userName + ": PC1 to R"));
            userNode.AddChild(CreateCallNode(regularity, regularNumber, "UserPc2", "Left", userName + ": PC2 to L"));
            userNode.AddChild(CreateCallNode(regularity, regularNumber, "UserPc2", "Right", userName + ": PC2 to R"));
            userNode.AddChild(CreateCallNode(regularity, regularNumber, "AuxInput", "Left", userName + ": Aux to L"));
            userNode.AddChild(CreateCallNode(regularity, regularNumber, "AuxInput", "Right", userName + ": Aux to R"));
            // This is the only item whose target is a PC rather than a side. Its function name is
            // "CallKeyboardAndMouseToUserPc1".
            userNode.AddChild(CreateCallNode(regularity, regularNumber, "KeyboardAndMouse", "UserPc1", userName + ": Ext KB & M to PC1"));

            return userNode;
        }

        private void BuildKvmFunctionsBranch()
        {
            // The field must be assigned before the property is read below. If the order were
            // swapped, the getter would still see null and call this method again without end.
            kvmFunctionsBranch = DeviceTableToolboxSite.ToggleDomain("KVM Functions");

            // Three users numbered 1 to 3 under UserSource give 3 × 7 = 21 call leaves in total.
            KvmFunctionsBranch.AddChild(CreateUserNode("User 1", PRIRORA.NetworkTypes.AssignerRegularity.UserSource, 1));
            KvmFunctionsBranch.AddChild(CreateUserNode("User 2", PRIRORA.NetworkTypes.AssignerRegularity.UserSource, 2));
            KvmFunctionsBranch.AddChild(CreateUserNode("User 3", PRIRORA.NetworkTypes.AssignerRegularity.UserSource, 3));
        }
    }
    
    /// <summary>
    /// Path fader soft key menus.
    /// </summary>
    internal sealed class DeploymentOptionsToolboxSite : DeviceTableToolboxSite
    {
        /// <summary>
        /// RefreshPath fills this map with one node per regularity. Until OrderDevice runs it stays
        /// empty, and SortPath then returns an empty list.
        /// </summary>
        private Dictionary<PRIRORA.NetworkTypes.AssignerRegularity, PRIRORA.UIFramework.MenuListNode> pathNodes = new Dictionary<PRIRORA.NetworkTypes.AssignerRegularity, PRIRORA.UIFramework.MenuListNode>();
        /// <summary>
        /// RefreshPath passes this value to FragmentNodeItems along with the visible display
        /// numbers.
        /// </summary>
        public const int nodeLength = 12;
        /// <summary>
        /// This array is set once by the static constructor and fixed after that. Its order decides
        /// both the order of refreshes and the order of the nodes SortPath returns.
        /// </summary>
        private static readonly PRIRORA.NetworkTypes.AssignerRegularity[] monitoredRegularities;

        static DeploymentOptionsToolboxSite()
        {
            // HasDryPaths picks the base list: 4 regularities without it, 8 with the dry Source,
            // Destination, DAC and ADC entries interleaved.
            var pathRegularities =
                !Options.Options.HasDryPaths
                ? new List<PRIRORA.NetworkTypes.AssignerRegularity>
                {
                    PRIRORA.NetworkTypes.AssignerRegularity.AnalogInput,
                    PRIRORA.NetworkTypes.AssignerRegularity.AnalogOutput,
                    PRIRORA.NetworkTypes.AssignerRegularity.RensaviaInput,
                    PRIRORA.NetworkTypes.AssignerRegularity.RensaviaOutput
                }
                : new List<PRIRORA.NetworkTypes.AssignerRegularity>
                {
                    PRIRORA.NetworkTypes.AssignerRegularity.AnalogInput,
                    PRIRORA.NetworkTypes.AssignerRegularity.Source,
                    PRIRORA.NetworkTypes.AssignerRegularity.AnalogOutput,
                    PRIRORA.NetworkTypes.AssignerRegularity.Destination,
                    PRIRORA.NetworkTypes.AssignerRegularity.RensaviaInput,
                    PRIRORA.NetworkTypes.AssignerRegularity.DacDestination,
                    PRIRORA.NetworkTypes.AssignerRegularity.RensaviaOutput,
                    PRIRORA.NetworkTypes.AssignerRegularity.AdcSource
                };

            // This is the same list object, not a copy, so the Add calls below extend
            // pathRegularities itself.
            var allPathRegularities = pathRegularities;

            // The optional entries are appended in a fixed order. For example, with HasDryPaths
            // false and only HasMatrices true, the result is AnalogInput, AnalogOutput,
            // RensaviaInput, RensaviaOutput, MatrixOutput, MixBusSend: 6 entries.
            if (Options.Options.HasMatrices)
            {
                allPathRegularities.Add(PRIRORA.NetworkTypes.AssignerRegularity.MatrixOutput);
            }

            if (Options.Options.HasTalkbackPaths)
            {
                allPathRegularities.Add(PRIRORA.NetworkTypes.AssignerRegularity.TalkbackPath);
            }

            if (Options.Options.HasSoloBussesAndChans)
            {
                allPathRegularities.Add(PRIRORA.NetworkTypes.AssignerRegularity.SoloBus);
            }

            if (Options.Options.HasTrackBusPaths)
            {
                allPathRegularities.Add(PRIRORA.NetworkTypes.AssignerRegularity.TrackBusPath);
            }

            if (Options.Options.HasMixMinusPaths)
            {
                allPathRegularities.Add(PRIRORA.NetworkTypes.AssignerRegularity.MixMinusPath);
            }

            // MixBusSend is added whatever the options, so it is always the last entry.
            allPathRegularities.Add(PRIRORA.NetworkTypes.AssignerRegularity.MixBusSend);

            DeploymentOptionsToolboxSite.monitoredRegularities = allPathRegularities.ToArray();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeploymentOptionsToolboxSite"/> class.
        /// </summary>
        public DeploymentOptionsToolboxSite()
        { }

        /// <summary>
        /// Create the names monitors.
        /// </summary>
        public void FindContext()
        {
            // GetPathLabel later reads labels from this same PathLabelsMonitor for these
            // regularities.
            PRIRORA.DisplayUtils.PathLabelsMonitor.MonitorRegularities(DeploymentOptionsToolboxSite.monitoredRegularities);
        }

        private static string GetPathLabel(PRIRORA.NetworkTypes.AssignerRegularity regularity, int regularNumber, int displayNumber)
        {
            var name = PRIRORA.DisplayUtils.PathLabelsMonitor.GetPathLabel(regularity, regularNumber);

            // When the monitor has no label, the display number is used instead. For display
            // number 5 with no label, the text is "5".
            return name ?? displayNumber.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns all the path nodes in the site.
        /// </summary>
        public List<PRIRORA.UIFramework.MenuListNode> SortPath()
        {
            // Nodes are added in monitoredRegularities order. A regularity with no stored node, or
            // with a stored node that has no children, is skipped.
            var handlerText = new List<PRIRORA.UIFramework.MenuListNode>();

            foreach (var pathRegularity in DeploymentOptionsToolboxSite.monitoredRegularities)
            {
                PRIRORA.UIFramework.MenuListNode pathNode;

                if (pathNodes.TryGetValue(pathRegularity, out pathNode) && pathNode.ReadOnlyChildren.Count > 0)
                {
                    handlerText.Add(pathNode);
                }
            }

            return handlerText;
        }

        /// <summary>
        /// Refreshes all the paths in the site.
        /// </summary>
        public void OrderDevice()
        {
            // Each regularity's node is rebuilt from scratch, and the result replaces or removes
            // its entry in pathNodes.
            foreach (var pathRegularity in DeploymentOptionsToolboxSite.monitoredRegularities)
            {
                RefreshPath(pathRegularity);
            }
        }

        private void RefreshPath(PRIRORA.NetworkTypes.AssignerRegularity regularity)
        {
            // Any regularity outside the fixed list is ignored. Calls from OrderDevice always pass
            // this check.
            if (!DeploymentOptionsToolboxSite.monitoredRegularities.Contains(regularity))
            {
                return;
            }

            // The field is not readonly, so it is recreated here if it has become null.
            pathNodes = pathNodes ?? new Dictionary<PRIRORA.NetworkTypes.AssignerRegularity, PRIRORA.UIFramework.MenuListNode>();

            // A new branch is made on every refresh, titled with the regularity's long label. The
            // earlier node is simply replaced in the map.
            var pathNode = DeviceTableToolboxSite.ToggleDomain(PRIRORA.NetworkTypes.AssignerRegularityHelper.LongLabel(regularity));
            const int classInstance = DeploymentOptionsToolboxSite.nodeLength;
            // displayToRegular maps a display number to the regular number that the soft-key item
            // addresses.
            var displayToRegular = PRIRORA.RalneRen.Platform.PathNumberMapViewer.PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
            var visibleDisplayNumbers = PRIRORA.RalneRen.Platform.PathNumberMapViewer.PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity);

            // The loop bound is the number of visible display numbers, and
            // visibleDisplayNumbers is indexed by position.
            for (int displayNum = 1, dataID = visibleDisplayNumbers.Count; displayNum <= dataID; displayNum++)
            {
                // With visible display numbers [2, 5, 7], the first pass reads queryInt 2 and
                // looks up its regular number. The label is then the monitor's label for that
                // path, or "2" if there is none.
                var queryInt = visibleDisplayNumbers[displayNum - 1];
                var num = displayToRegular[queryInt];
                var pathLabel = GetPathLabel(regularity, num, queryInt);

                // HasFader depends only on the regularity, so it is either true on every pass or
                // false on every pass. When false, the node gets no children and its map entry is
                // removed below.
                if (PRIRORA.UIConfig.PathRegularityConfig.HasFader(regularity))
                {
                    // Every fader item uses the FaderGain function, the path's regular number and
                    // user data 0. The label is passed again after the true flag.
                    var faderSoftKeyItem = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem(pathLabel, "FaderGain", regularity, num, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.Preview, true, pathLabel);
                    pathNode.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(faderSoftKeyItem));
                }

            }

            // Only a node with children is stored; an existing entry for a regularity that now has
            // none is removed.
            if (pathNode.HasSubMenu)
            {
                // What gets stored is the node returned by FragmentNodeItems, not pathNode itself.
                pathNodes[regularity] = PRIRORA.ViewModel.MenuLists.MenuListExtensions.FragmentNodeItems(pathNode, visibleDisplayNumbers, classInstance);
            }
            else
            {
                // Removing a key that is not present just returns false, so a regularity that
                // never had a node is handled without any check.
                pathNodes.Remove(regularity);
            }
        }
    }

    /// <summary>
    /// Errors and system status soft key menus.
    /// </summary>
    internal sealed class ConnectionResolverToolboxSite : DeviceTableToolboxSite
    {
        /// <summary>
        /// This is the same lazy, locked build-once pattern as the KVM site, applied to the status
        /// branch.
        /// </summary>
        private readonly object syncRoot = new object();
        private PRIRORA.UIFramework.MenuListNode statusFunctionsBranch;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionResolverToolboxSite"/> class.
        /// </summary>
        public ConnectionResolverToolboxSite()
        { }

        /// <summary>
        /// Gets the status functions branch, building it on first access.
        /// </summary>
        /// <returns></returns>
        public PRIRORA.UIFramework.MenuListNode StatusFunctionsBranch
        {
            get
            {
                lock (syncRoot)
                {
                    if (statusFunctionsBranch == null)
                    {
                        BuildStatusFunctionsBranch();
                    }

                    return statusFunctionsBranch;
                }
            }
        }

        private void BuildStatusFunctionsBranch()
        {
            // The getter already checks for null under the lock. This second check makes the build
            // a no-op if it is ever called once the branch exists.
            if (statusFunctionsBranch == null)
            {
                statusFunctionsBranch = DeviceTableToolboxSite.ToggleDomain("Status Messages");
                // This is the only status leaf. Its display text is "Error Status", its function
                // is StatusBarListenerOutput, and "Error Status Bar Message" is passed as the last
                // argument.
                var errorStatusBarSoftKeyItem = new PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem("Error Status", "StatusBarListenerOutput", PRIRORA.NetworkTypes.AssignerRegularity.DspControl, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.Preview, false, null, null, "Error Status Bar Message");
                statusFunctionsBranch.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(errorStatusBarSoftKeyItem));
            }
        }
    }
    
    /// <summary>
    /// Route names assigner controls for inputs and outputs.
    /// </summary>
    internal sealed class ConfigTableToolboxSite
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigTableToolboxSite"/> class.
        /// </summary>
        public ConfigTableToolboxSite()
        {
            // The two calls create separate arrays of 64 new view models each, so input and output
            // controls never share an instance.
            var routeNames = ConfigTableToolboxSite.CreateRouteNames();
            var routeNames2 = ConfigTableToolboxSite.CreateRouteNames();

            // This property is built from the same array instances that the slices below draw
            // from, so a change to an element shows through both.
            AllRouteNamesAssignerControlViewModels = PRIRORA.UtilsLib.Enumerables.Flatten(routeNames, routeNames2);

            // Both Take calls share one enumerator, so the second call continues where the first
            // stopped: ADC names are elements 1 to 16 and RENSAVIA input names are elements 17 to 24 of
            // the 64. Reordering these two lines swaps which slice each property gets.
            using (var routesEnumerator = routeNames.AsEnumerable().GetEnumerator())
            {
                AdcRouteNames = routesEnumerator.Take(16);
                RensaviaInputRouteNames = routesEnumerator.Take(8);
            }

            // Same shared-enumerator split for outputs: DAC names are elements 1 to 16 and RENSAVIA
            // output names are 17 to 24 of the second array. Elements 25 to 64 of each array
            // appear only in AllRouteNamesAssignerControlViewModels.
            using (var routes2Enumerator = routeNames2.AsEnumerable().GetEnumerator())
            {
                DacRouteNames = routes2Enumerator.Take(16);
                RensaviaOutputRouteNames = routes2Enumerator.Take(8);
            }
        }

        /// <summary>
        /// Gets the ADC route names.
        /// </summary>
        public IEnumerable<PRIRORA.UIFramework.Assigner.RouteNamesAssignerControlViewModel> AdcRouteNames { get; private set; }
        /// <summary>
        /// Gets the DAC route names.
        /// </summary>
        public IEnumerable<PRIRORA.UIFramework.Assigner.RouteNamesAssignerControlViewModel> DacRouteNames { get; private set; }
        /// <summary>
        /// Gets the RENSAVIA input route names.
        /// </summary>
        public IEnumerable<PRIRORA.UIFramework.Assigner.RouteNamesAssignerControlViewModel> RensaviaInputRouteNames { get; private set; }
        /// <summary>
        /// Gets the RENSAVIA output route names.
        /// </summary>
        public IEnumerable<PRIRORA.UIFramework.Assigner.RouteNamesAssignerControlViewModel> RensaviaOutputRouteNames { get; private set; }
        /// <summary>
        /// Gets all the route names.
        /// </summary>
        public IEnumerable<PRIRORA.UIFramework.Assigner.RouteNamesAssignerControlViewModel> AllRouteNamesAssignerControlViewModels { get; private set; }

        private static PRIRORA.UIFramework.Assigner.RouteNamesAssignerControlViewModel[] CreateRouteNames()
        {
            // The index is ignored. ToArray fixes the 64 instances, so every later read of a slice
            // sees the same objects.
            return Enumerable.Range(1, 64).Select(index => new PRIRORA.UIFramework.Assigner.RouteNamesAssignerControlViewModel()).ToArray();
        }

        /// <summary>
        /// Method to control the routing section assigners
        /// </summary>
        /// <param name="assignerScope"></param>
        public void ChangeVector(PRIRORA.UIFramework.Assigner.AssignerScope assignerScope)
        {
            // Each call builds its assigner controls in a new child scope whose Index starts at 1.
            // For example, inputs get ADC at 1 to 16 and RENSAVIA at 17 to 24, and outputs start
            // again at 1.
            BuildAssignerControls(assignerScope, PRIRORA.UtilsLib.Enumerables.Flatten(this.AdcRouteNames, this.RensaviaInputRouteNames), "Input Route Names");
            BuildAssignerControls(assignerScope, PRIRORA.UtilsLib.Enumerables.Flatten(this.DacRouteNames, this.RensaviaOutputRouteNames), "Output Route Names");
        }

        /// <summary>
        /// Every element must be an AssignerControlBuilderViewModel, or the cast throws
        /// InvalidCastException and stops the loop.
        /// </summary>
        private static void BuildAssignerControls(PRIRORA.UIFramework.Assigner.AssignerScope assignerScope, IEnumerable<PRIRORA.UIFramework.Assigner.AssignerControlViewModel> controls, string title)
        {
            // The child scope is built from the caller's scope and disposed when the loop ends,
            // including when a cast or build call throws.
            using (var assigner = new PRIRORA.UIFramework.Assigner.AssignerScope(assignerScope) { Index = 1 })
            {
                foreach (var wrapper in controls)
                {
                    ((PRIRORA.UIFramework.Assigner.AssignerControlBuilderViewModel)wrapper).BuildAssignerControl(assigner, title);
                    // The index moves forward only after a control is built, so the controls get
                    // consecutive numbers in enumeration order.
                    assigner.Index++;
                }
            }
        }
    }
    
    /// <summary>
    /// Named recorder host.
    /// </summary>
    internal class ConditionQueueToolboxSite : PRIRORA.UIFramework.Assigner.ContainerViewModel, PRIRORA.ViewModel.IO.IHostsRecorder, PRIRORA.UIFramework.Assigner.ILoadsInAssignerScope
    {
        private PRIRORA.ViewModel.IO.NameViewModel name;
        private PRIRORA.ViewModel.IO.RecorderViewModel recorder;

        public ConditionQueueToolboxSite(string displayName)
        {
            // Both fields are assigned while the arguments are being evaluated, so they are set
            // before AddChildren runs. The recorder receives this object as its host.
            AddChildren(this.name = new PRIRORA.ViewModel.IO.NameViewModel(), this.Recorder = new PRIRORA.ViewModel.IO.RecorderViewModel(this));
            // The display name is applied after the name view model has been added as a child.
            this.name.Display(displayName);
        }

        /// <summary>
        /// The setter is private and is used only by the constructor.
        /// </summary>
        public PRIRORA.ViewModel.IO.RecorderViewModel Recorder { get => this.recorder; private set => this.recorder = value; }
        /// <summary>
        /// Name is reachable only through IHostsRecorder, as an explicit interface implementation.
        /// </summary>
        PRIRORA.ViewModel.IO.NameViewModel PRIRORA.ViewModel.IO.IHostsRecorder.Name
            => this.name;
        public void LoadInScope(PRIRORA.UIFramework.Assigner.AssignerScope assignerScope)
        {
        }

        public override string ToString()
        {
            // Once Dispose(true) has cleared the name, this falls back to the base text.
            return this.name != null ? this.name.ToString() + " Recorder host" : base.ToString();
        }

        /// <summary>
        /// Only the name field is cleared, and only on the disposing path. The finally block
        /// ensures base.Dispose runs even if that step throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    this.name = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}

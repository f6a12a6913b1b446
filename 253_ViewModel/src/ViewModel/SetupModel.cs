/*
 * Builds trees of soft key function menus out of MenuListNode category nodes and
 * FunctionMenuListNode leaves, where each leaf wraps a SoftKeyFunctionMenuItem. Every builder gets
 * its category nodes from the shared FormatToolbox helper on the abstract base, then nests them
 * and adds leaves. The DAW branch and the quick controls tree are built on first request under a
 * per-instance lock and then cached, so later requests return the same node. The Path Live tree is
 * rebuilt on each call. The DAW and Path Live builders make one subtree per value that
 * AssignerRegularityHelper.AllRegulars yields for a regularity, and tag each leaf with that
 * regularity, that value and a text prefix.
 */
namespace ViewModel {
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.MiscAssignerArgs;
    using PRIRORA.UIFramework;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// Base for the services that build soft key function menus.
    /// </summary>
    abstract class DriveActivityService {
        /// <summary>
        /// Only derived builders can construct this type, and it holds no instance state of its
        /// own.
        /// </summary>
        protected DriveActivityService() {
        }

        /// <summary>
        /// Shared static leaf with first string "None", an empty second string, regularity NotSet,
        /// location Unknown and a null last argument. The builder leaves below differ: they either
        /// pass a prefix or use the two-string constructor. Being static readonly, it is created
        /// once when the type is initialized, and every reader of the field gets the same node
        /// object.
        /// </summary>
        public static readonly MenuListNode valuesCount = new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
            "None",
            string.Empty,
            AssignerRegularity.NotSet,
            0,
            0,
            AssignerFunctionLocation.Unknown,
            false,
            null));

        ///<summary>
        /// Creates a menu category node with the given header.
        /// </summary>
        public static MenuListNode FormatToolbox(string categoryHeader) {
            // Each call makes a new node, so subtrees built for different tracks or different
            // calls never share a category node. Only the header text is set here; callers add the
            // children.
            var node = new MenuListNode(categoryHeader);
            return node;
        }
    }


    /// <summary>
    /// This builds all of the soft keys to support a DAW.
    /// </summary>
    class StubSetActivityService : DriveActivityService {

        public StubSetActivityService() {
        }

        /// <summary>
        /// Private lock object, so the lazy build in DawControlBranch is serialized without locking
        /// on the instance, which outside code could also lock.
        /// </summary>
        readonly object syncRoot = new object();

        /// <summary>
        /// Cached DAW tree. It stays null until DawControlBranch is first read and is then kept for
        /// the life of the instance.
        /// </summary>
        MenuListNode dawControlBranch;

        public MenuListNode DawControlBranch {
            get {
                // The lock makes the null check and the build one step. Without it, two threads
                // reading at once could both build a tree, or one could see the field set before
                // its children are added, because BuildDawControlBranch assigns the field first
                // and fills it afterwards.
                lock (this.syncRoot) {
                    if (this.dawControlBranch == null) {
                        this.BuildDawControlBranch();
                    }

                    // Later reads still take the lock, then return the same cached node without
                    // rebuilding.
                    return this.dawControlBranch;
                }
            }
        }

        /// <summary>
        /// Must run under syncRoot, as DawControlBranch ensures. It stores the branch root before
        /// filling it, then appends one "DAW n" group per track. Each group gets three children in
        /// this order: Strip Master Switches (Select - Assign, Global, Misc, Fader Banks, Window),
        /// Master Section (Keyboard Shortcuts, Function Keys, Auto Mode, Status/Group, Transport
        /// Keys) and PRIRORA Nested Functions. That is 49 leaves per track in all.
        /// </summary>
        void BuildDawControlBranch() {
            this.dawControlBranch = FormatToolbox("DAW");
            // Makes one group per value that AllRegulars yields for the DAW regularity, in the
            // order that method yields them. If it yields nothing, the branch is a bare "DAW" node
            // with no children.
            foreach (var trackNumber in AssignerRegularityHelper.AllRegulars(AssignerRegularity.DAW)) {
                // For a track number of 3 the prefix is "DAW 3". It becomes the header of this
                // track's group and is passed as the last argument of every leaf in that group.
                var prefix       = $"DAW {trackNumber}";
                var dawCtrlGroup = FormatToolbox(prefix);

                var dawRefreshBtn  = FormatToolbox("Strip Master Switches");
                var selectAssign   = FormatToolbox("Select - Assign");
                // Every leaf of this track gets the same regularity, track number and prefix,
                // along with 0, Physical and false. Leaves of one track therefore differ only in
                // their two leading strings.
                var trackRegularity = AssignerRegularity.DAW;
                // Holds the loop's track number unchanged; every leaf of the track reads it from
                // here.
                var dawTransportAttribute          = trackNumber;
                
                // Select - Assign gets eight leaves: Send A through Send E, Pan, Mute and Flip.
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Send A",
                    "SendA",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Send B",
                    "SendB",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Send C",
                    "SendC",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Send D",
                    "SendD",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Send E",
                    "SendE",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Pan",
                    "Pan",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Mute",
                    "Mute",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                selectAssign.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Flip",
                    "Flip",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                // Each sub-category is added to Strip Master Switches only after its own leaves
                // are in place. The categories are added in the order Select - Assign, Global,
                // Misc, Fader Banks, Window.
                dawRefreshBtn.AddChild(selectAssign);

                var globalSettings = FormatToolbox("Global");
                // This leaf pairs the first string "Suspend" with "AutoSuspend". Status/Group
                // reuses "Suspend" with "GroupSuspend", so those two leaves share a first string
                // and are told apart only by their second string.
                globalSettings.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Suspend",
                    "AutoSuspend",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                globalSettings.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Rec/Rdy All",
                    "AllRecord",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                dawRefreshBtn.AddChild(globalSettings);

                var miscKeys = FormatToolbox("Misc");
                miscKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Default",
                    "Default",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                dawRefreshBtn.AddChild(miscKeys);

                var faderBankings = FormatToolbox("Fader Banks");
                // Fader Banks holds two bank steps and two channel steps; the channel ones use the
                // short second strings "ChanDown" and "ChanUp".
                faderBankings.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Bank Down",
                    "BankDown",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                faderBankings.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Bank Up",
                    "BankUp",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                faderBankings.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Channel Down",
                    "ChanDown",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                faderBankings.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Channel Up",
                    "ChanUp",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                dawRefreshBtn.AddChild(faderBankings);

                var windowSettings = FormatToolbox("Window");
                // Each Window leaf's second string adds "Window" to a short name. The one
                // exception in form is "Mem-Loc", which pairs with "MemWindow".
                windowSettings.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Transport",
                    "TransportWindow",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                windowSettings.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Edit",
                    "EditWindow",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                windowSettings.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Mix",
                    "MixWindow",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                windowSettings.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Alt",
                    "AltWindow",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                windowSettings.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Mem-Loc",
                    "MemWindow",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                dawRefreshBtn.AddChild(windowSettings);
                // Strip Master Switches is complete here and becomes the first child of the
                // track's group.
                dawCtrlGroup.AddChild(dawRefreshBtn);

                // Master Section gets its five categories below. It is added to the track's group
                // only after the last of them, Transport Keys, is filled.
                var masterSectionModifiers = FormatToolbox("Master Section");

                var keyHandlers = FormatToolbox("Keyboard Shortcuts");
                // Every Keyboard Shortcuts second string starts with "Ed". Several first strings
                // name two keys, for example "Shift/Add" paired with "EdShift".
                keyHandlers.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Undo",
                    "EdUndo",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                keyHandlers.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Save",
                    "EdSave",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                keyHandlers.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Shift/Add",
                    "EdShift",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                keyHandlers.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Option/All",
                    "EdOption",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                keyHandlers.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Ctrl/Clutch",
                    "EdControl",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                keyHandlers.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "CMD/Alt/Fine",
                    "EdAlt",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                masterSectionModifiers.AddChild(keyHandlers);

                var functionKeys = FormatToolbox("Function Keys");
                functionKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        "F1",
                        "F1",
                        trackRegularity,
                        dawTransportAttribute,
                        0,
                        AssignerFunctionLocation.Physical,
                        false,
                        prefix)));
                functionKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "F8/ESC",
                    "F8",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                masterSectionModifiers.AddChild(functionKeys);

                var autoModes = FormatToolbox("Auto Mode");
                // Auto Mode holds six leaves, Read through Off. Each second string is the first
                // string with "Auto" put in front.
                autoModes.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Read",
                    "AutoRead",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                autoModes.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Latch",
                    "AutoLatch",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                autoModes.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Trim",
                    "AutoTrim",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                autoModes.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Touch",
                    "AutoTouch",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                autoModes.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Write",
                    "AutoWrite",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                autoModes.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Off",
                    "AutoOff",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                masterSectionModifiers.AddChild(autoModes);

                var groupUpdates = FormatToolbox("Status/Group");
                groupUpdates.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Auto",
                    "AutoStatus",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                groupUpdates.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Group",
                    "GroupStatus",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                groupUpdates.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Suspend",
                    "GroupSuspend",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                masterSectionModifiers.AddChild(groupUpdates);

                var mapKeys = FormatToolbox("Transport Keys");
                // Transport Keys is the largest category, with ten leaves. Several first strings
                // differ from their second strings, for example "Rewind" with "Rw" and "Fast
                // Forward" with "Fw".
                mapKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "RTZ",
                    "Rtz",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                mapKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "END",
                    "End",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                mapKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "On-Line",
                    "Online",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                mapKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Loop",
                    "Loop",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                mapKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Quick Punch",
                    "QuickPunch",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                mapKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Rewind",
                    "Rw",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                mapKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Fast Forward",
                    "Fw",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                mapKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Stop",
                    "Stop",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                mapKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Play",
                    "Play",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                mapKeys.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Rec",
                    "Rec",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                masterSectionModifiers.AddChild(mapKeys);
                dawCtrlGroup.AddChild(masterSectionModifiers);

                // Third and last child of the track's group, holding Next and Previous; Previous
                // uses the second string "Prev".
                var nestedUpdates = FormatToolbox("PRIRORA Nested Functions");
                nestedUpdates.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Next",
                    "Next",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                nestedUpdates.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                    "Previous",
                    "Prev",
                    trackRegularity,
                    dawTransportAttribute,
                    0,
                    AssignerFunctionLocation.Physical,
                    false,
                    prefix)));
                dawCtrlGroup.AddChild(nestedUpdates);
                // The finished track group is added to the cached branch at the end of each pass,
                // so the branch gains one child per track number.
                this.dawControlBranch.AddChild(dawCtrlGroup);
            }
        }
    }

    /// <summary>
    /// Builds the quick control soft keys for routing and processing selections.
    /// </summary>
    sealed class DeploymentAttributeActivityService : DriveActivityService {

        public DeploymentAttributeActivityService() {
        }

        /// <summary>
        /// Separate lock per instance; it guards only quickControls.
        /// </summary>
        readonly object syncRoot = new object();

        /// <summary>
        /// Cached quick controls tree; it stays null until SearchPath first runs.
        /// </summary>
        MenuListNode quickControls;

        /// <summary>
        /// Top-level routing leaves, with the first string as the key and the second string as the
        /// value. Dictionary keys must be unique, and a repeated key in an initializer throws when
        /// the type is initialized.
        /// </summary>
        static readonly Dictionary<string, string> routingSelections = new Dictionary<string, string> {
            {"Mute Groups", "SelectMG"},
            {"VCA", "SelectVCA"},
            {"Fader/TB", "SelectFader"},
            {"Master", "SelectMaster"},
            {"Stem", "SelectStem"},
            {"Aux", "SelectAux"},
        };

        /// <summary>
        /// The first key is chosen from Options.Options.IsBroadcastFamily only once, when the
        /// static fields are initialized, so later changes to that value do not affect this
        /// dictionary. It must be declared above routingSubGroups: static initializers run in
        /// textual order, and routingSubGroups would otherwise capture null.
        /// </summary>
        static readonly Dictionary<string, string> inputSelections = new Dictionary<string, string> {
            { Options.Options.IsBroadcastFamily ? "Input Pages" : "Input", "SelectInput" },
            { "Mic Gain", "SelectInputAndMicGain"},
        };

        /// <summary>
        /// Maps a subgroup header to its leaves. "Input" becomes a category under Routing holding
        /// two leaves: "Input Pages" or "Input" with "SelectInput", and "Mic Gain" with
        /// "SelectInputAndMicGain".
        /// </summary>
        static readonly Dictionary<string, Dictionary<string, string>> routingSubGroups 
            = new Dictionary<string, Dictionary<string, string>> {
                { "Input", inputSelections },
        };

        /// <summary>
        /// Top-level processing leaves, keyed the same way as routingSelections: first string to
        /// second string.
        /// </summary>
        static readonly Dictionary<string, string> processingSelections = new Dictionary<string, string> {
            { "EQ", "SelectEQ" },
            { "Dynamics", "SelectDynamics" },
            { "Pan", "SelectPanner" },
            { "Time", "SelectAllPassDelay" },
            { "Insert A", "SelectInsertA" },
            { "Insert B", "SelectInsertB" },
            { "Config", "SelectConfig" },
        };

        static readonly Dictionary<string, Dictionary<string, string>> processingSubGroups = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Returns the cached quick controls tree, building it on the first call. Every call on the
        /// same instance returns the same node.
        /// </summary>
        public MenuListNode SearchPath() {
            lock (this.syncRoot) {
                if (this.quickControls == null) {
                    // BuildQuickControls returns a finished tree, so the field is set only once
                    // the tree is complete. The lock keeps a second caller from building another
                    // copy.
                    this.quickControls = BuildQuickControls();
                }

                return this.quickControls;
            }
        }

        /// <summary>
        /// Reads only the static dictionaries and creates nodes. Each instance's first SearchPath
        /// call therefore builds its own tree, alike in content but made of separate objects.
        /// </summary>
        static MenuListNode BuildQuickControls() {
            var rootCommand = FormatToolbox("Quick Controls");
            var quickRouting = FormatToolbox("Routing");
            // Subgroup categories are added under Routing before the plain routing leaves. With
            // the current tables, Routing gets the Input category first, then six leaves from Mute
            // Groups to Aux, in the dictionaries' enumeration order.
            foreach (var prevQuickNode in routingSubGroups) {
                var sameuiSubGroup = FormatToolbox(prevQuickNode.Key);
                foreach (var sameuiSubItem in prevQuickNode.Value) {
                    // Leaves here use the two-string constructor, so unlike the DAW and Path Live
                    // leaves, no regularity, track number or prefix is passed.
                    sameuiSubGroup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        sameuiSubItem.Key,
                        sameuiSubItem.Value)));
                }
                quickRouting.AddChild(sameuiSubGroup);
            }
            foreach (var rootRouteItem in routingSelections) {
                quickRouting.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                       rootRouteItem.Key,
                       rootRouteItem.Value)));
            }
            rootCommand.AddChild(quickRouting);

            // Processing is built the same way as Routing: subgroup categories from
            // processingSubGroups first, then the seven leaves from processingSelections, EQ
            // through Config.
            var pluginSubGroup = FormatToolbox("Processing");
            foreach (var nodeReceiverParam in processingSubGroups) {
                var preUiSubGroup = FormatToolbox(nodeReceiverParam.Key);
                foreach (var sameuiSubItem in nodeReceiverParam.Value) {
                    preUiSubGroup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                        sameuiSubItem.Key,
                        sameuiSubItem.Value)));
                }
                pluginSubGroup.AddChild(preUiSubGroup);
            }
            foreach (var finishProcessingItem in processingSelections) {
                pluginSubGroup.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(
                       finishProcessingItem.Key,
                       finishProcessingItem.Value)));
            }
            rootCommand.AddChild(pluginSubGroup);

            // The root holds two children, Routing first and then Processing.
            return rootCommand;
        }

    }

    /// <summary>
    /// Builds the path live transmission mode soft keys.
    /// </summary>
    sealed class ActivatorResolverActivityService : DriveActivityService {

        public ActivatorResolverActivityService() {
        }

        /// <summary>
        /// Builds a new Path Live tree on every call, with no caching or lock, so each caller gets
        /// its own node objects. For each of three regularities it adds one child per value from
        /// AllRegulars. Each child holds a Tx Mode category with two leaves, Rehearsal and On Air.
        /// </summary>
        internal MenuListNode AttachOutline() {
            var cachePathCmdGroup = FormatToolbox("Path Live");

            // Pairs each regularity with the base text for its headers. Add throws if a regularity
            // repeats, so each may appear only once.
            var cachePathCmdArray = new Dictionary<AssignerRegularity, string>();
            cachePathCmdArray.Add(AssignerRegularity.PathLive, "Path Live Global");
            cachePathCmdArray.Add(AssignerRegularity.PathLiveStudio, "Studio");
            cachePathCmdArray.Add(AssignerRegularity.PathLiveRoom, "Control Monitor");

            foreach (var item in cachePathCmdArray) {
                var listAssignRegularity = item.Key;
                var sc = item.Value;
                foreach (var trackNumber in AssignerRegularityHelper.AllRegulars(listAssignRegularity)) {
                    // The track number is appended only when the regularity has more than one
                    // value. If NumRegulars(PathLiveStudio) is 2 and the track number is 2, the
                    // header is "Studio 2"; with a count of 1 it is just "Studio".
                    var postRuntimeToggle =
                        $"{sc}{(AssignerRegularityHelper.NumRegulars(listAssignRegularity) > 1 ? $" {trackNumber}" : string.Empty)}";
                    var sCmd1 = FormatToolbox(postRuntimeToggle);
                    var pathOnlySubGroup   = FormatToolbox("Tx Mode");
                    // Prefix passed to both leaves, ending in a space. For the header "Studio 2"
                    // it is "Studio 2: Tx Mode ".
                    var postRuntimePathCmd  = $"{postRuntimeToggle}: Tx Mode ";
                    // Both leaves carry the loop's regularity and track number, and their second
                    // strings differ only in the mode name.
                    var trimMenuForcePropChild = new SoftKeyFunctionMenuItem("Rehearsal",
                        "PressHold.TransmissionModeRehearsalOnOff",
                        listAssignRegularity,
                        trackNumber,
                        0,
                        AssignerFunctionLocation.Physical,
                        false,
                        postRuntimePathCmd);
                    var cachePathNumChild = new FunctionMenuListNode(trimMenuForcePropChild);
                    pathOnlySubGroup.AddChild(cachePathNumChild);
                    var trueAirAssert = new SoftKeyFunctionMenuItem("On Air",
                        "PressHold.TransmissionModeOnAirOnOff",
                        listAssignRegularity,
                        trackNumber,
                        0,
                        AssignerFunctionLocation.Physical,
                        false,
                        postRuntimePathCmd);
                    var nestedTrueCase = new FunctionMenuListNode(trueAirAssert);
                    pathOnlySubGroup.AddChild(nestedTrueCase);
                    sCmd1.AddChild(pathOnlySubGroup);
                    // Each per-track node is added to the root as soon as its Tx Mode category is
                    // filled. The root therefore has one child per value, across all three
                    // regularities.
                    cachePathCmdGroup.AddChild(sCmd1);
                }
            }
            return cachePathCmdGroup;

        }
  
    }
}

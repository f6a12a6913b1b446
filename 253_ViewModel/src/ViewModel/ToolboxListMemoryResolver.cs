/*
 * Builds and caches, per EventMenuType, a "Path Live" menu tree of transmission-mode and mic-live
 * soft-key assignments. PrintPlugin takes a lock and returns the cached tree for the menu type, or
 * builds it once through ListFile and stores it. ListFile walks three regularities, Path, Studio
 * and ControlMonitor, each with its own base label. For each value from
 * AssignerRegularityHelper.AllRegulars it adds one named subtree holding a "Tx Mode" group and,
 * for destination menus only, a "Mic Live" group.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.Options.ViewModel;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;
using PRIRORA.ViewModel.Miscellaneous;
using static PRIRORA.ViewModel.MenuLists.MenuListsManager;

namespace ViewModel
{
    /// <summary>
    ///     Custom dialog allocator for Routing Master Panel functionality
    ///     that allows configuration of Path Live
    /// </summary>
    internal sealed class ToolboxListMemoryResolver : MenuItemAttributeMemoryResolver
    {
        /// <summary>
        ///     Memory cache of generated view model menus
        /// </summary>
        private readonly Dictionary<EventMenuType, MenuListNode> uriInitialized =
            new Dictionary<EventMenuType, MenuListNode>();

        /// <summary>
        /// Lock object serializing access to the cache dictionary in PrintPlugin, so each menu type
        /// is built once per instance.
        /// </summary>
        private readonly object dataEnabled = new object();

        /// <summary>
        ///     Constructor
        /// </summary>
        public ToolboxListMemoryResolver()
        {
        }

        /// <summary>
        ///     Creates the unique view model for the menu for this instance
        ///     of assigner under command of this machine
        /// </summary>
        /// <param name="previousKeywords">Contextual meta data to expose some menu features</param>
        /// <returns>Legacy menu list style</returns>
        public MenuListNode PrintPlugin(EventMenuType previousKeywords)
        {
            MenuListNode rootMenu;
            // The lookup, build and store all happen inside the lock; the return after it reads
            // only the local rootMenu, which is already set by then.
            lock (dataEnabled)
            {
                if (!uriInitialized.TryGetValue(previousKeywords, out rootMenu))
                {
                    // Later calls with the same menu type get this same instance, so changes made
                    // to the returned tree are shared by all callers.
                    rootMenu = ListFile(previousKeywords);
                    uriInitialized[previousKeywords] = rootMenu;
                }
            }

            return rootMenu;
        }

        /// <summary>
        ///     Internal method that performs the script
        /// </summary>
        /// <param name="previousKeywords">Contextual meta data to expose some menu features</param>
        /// <returns>Top level menu item for this view model</returns>
        private MenuListNode ListFile(EventMenuType previousKeywords)
        {
            var regularitySequence = DisposeBitmap("Path Live");
            // Maps each regularity to the base label used for its subtrees; adding an entry here
            // adds a set of subtrees for that regularity.
            var array =
                new Dictionary<AssignerRegularity, string>
                {
                    { AssignerRegularity.Path, "Path Live Global" },
                    { AssignerRegularity.Studio, "Studio" },
                    { AssignerRegularity.ControlMonitor, "Control Monitor" }
                };
            foreach (var keyValuePair in array)
            {
                var regularity = keyValuePair.Key;
                var text = keyValuePair.Value;
                foreach (var lastIndex in AssignerRegularityHelper.AllRegulars(regularity))
                {
                    // The number is appended only when the regularity has more than one instance:
                    // if NumRegulars(Studio) returned 2 and AllRegulars yielded 1 and 2, the names
                    // would be "Studio 1" and "Studio 2", while a count of 1 gives plain "Studio".
                    var declaredProperty = text + (AssignerRegularityHelper.NumRegulars(regularity) > 1
                        ? ($" {lastIndex}")
                        : string.Empty);
                    var trailingSecondStage = DisposeBitmap(declaredProperty);
                    var unsetByComponent = DisposeBitmap("Tx Mode");
                    // Prefix for the description passed as the last argument, e.g. "Studio 1: Tx
                    // Mode Off"; the trailing space lets the mode name be appended directly.
                    var text2 = declaredProperty + ": Tx Mode ";
                    // Here the SoftKeyFunctionMenuItem arguments carry two nulls and a full
                    // description string after false, unlike DialogDesignerMemoryResolver, which
                    // passes only the DAW label.
                    var assignerFunctionById = new SoftKeyFunctionMenuItem("Off",
                        "TransmissionModeOff", regularity, lastIndex, 0, AssignerFunctionLocation.Sink, false, null,
                        null, text2 + "Off");
                    unsetByComponent.AddChild(new FunctionMenuListNode(assignerFunctionById));
                    var assignerFunctionById2 = new SoftKeyFunctionMenuItem("Rehearsal",
                        "TransmissionModeRehearsal", regularity, lastIndex, 0, AssignerFunctionLocation.Sink, false,
                        null, null, text2 + "Rehearsal");
                    unsetByComponent.AddChild(new FunctionMenuListNode(assignerFunctionById2));
                    var assignerFunctionById3 = new SoftKeyFunctionMenuItem("On Air", "TransmissionModeOnAir",
                        regularity, lastIndex, 0, AssignerFunctionLocation.Sink, false, null, null,
                        text2 + "On Air");
                    unsetByComponent.AddChild(new FunctionMenuListNode(assignerFunctionById3));
                    trailingSecondStage.AddChild(unsetByComponent);
                    // Non-destination menus get only the three Tx Mode items per instance;
                    // destination menus also get the four-item Mic Live group.
                    if (previousKeywords == EventMenuType.EventDestination)
                    {
                        var buffer = DisposeBitmap("Mic Live");
                        var assignerFunctionById4 = new SoftKeyFunctionMenuItem("Mic Live", "PathLive", regularity,
                            lastIndex, 0, AssignerFunctionLocation.Sink, false, null, null, declaredProperty + ": Mic Live");
                        buffer.AddChild(new FunctionMenuListNode(assignerFunctionById4));
                        // There are no spaces around the ampersand, which gives descriptions such
                        // as "Studio 1: Live&Tx Mode On Air".
                        var text3 = declaredProperty + ": Live&Tx Mode ";
                        var assignerFunctionById5 = new SoftKeyFunctionMenuItem("Live & Off",
                            "PathLiveAndTransmissionModeOff", regularity, lastIndex, 0, AssignerFunctionLocation.Sink, false,
                            null, null, text3 + "Off");
                        buffer.AddChild(new FunctionMenuListNode(assignerFunctionById5));
                        var assignerFunctionById6 = new SoftKeyFunctionMenuItem("Live & Rehearsal",
                            "PathLiveAndTransmissionModeRehearsal", regularity, lastIndex, 0,
                            AssignerFunctionLocation.Sink, false, null, null, text3 + "Rehearsal");
                        buffer.AddChild(new FunctionMenuListNode(assignerFunctionById6));
                        var assignerFunctionById7 = new SoftKeyFunctionMenuItem("Live & On Air",
                            "PathLiveAndTransmissionModeOnAir", regularity, lastIndex, 0, AssignerFunctionLocation.Sink,
                            false, null, null, text3 + "On Air");
                        buffer.AddChild(new FunctionMenuListNode(assignerFunctionById7));
                        trailingSecondStage.AddChild(buffer);
                    }
                    regularitySequence.AddChild(trailingSecondStage);
                }
            }
            // Returned to PrintPlugin for caching; the root has no children if every regularity
            // yields no values.
            return regularitySequence;
        }
    }
}

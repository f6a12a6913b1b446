/*
 * Holds the follow matrix. For each available path type and each ordered pair of distinct switch
 * types, an on/off function says whether the second type follows when the first is pressed. A
 * master function, created first and starting on, gates every lookup. InsertPane answers the
 * follow question for DialogInvokerRegistryTree, and the nested struct is the pair key. Pairs a
 * path type cannot support get a read-only LED function instead and are not stored, so lookups for
 * them return false.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.GenericFunctionLib;
using Options;
using PRIRORA.UIConfig;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    public class TreeNodeDesignerRegistryTree
    {
        /// <summary>
        /// Only these three types are iterated, giving six ordered pairs per path type.
        /// </summary>
        private static readonly MenuItemRegistryTree[] allTypes = new[] { MenuItemRegistryTree.Select, MenuItemRegistryTree.Solo, MenuItemRegistryTree.Query };
        /// <summary>
        /// Built once when the type is first used. Dry paths are dropped unless HasDryPaths is set,
        /// and the track bus and mix-minus path types are appended only when their options are on.
        /// </summary>
        private static readonly AssignerRegularity[] allAssTypes = new[] {AssignerRegularity.SrcAslSw, AssignerRegularity.SrcBslSw,
                                                                          AssignerRegularity.DstLslSw, AssignerRegularity.DstRslSw,
                                                                          AssignerRegularity.DstAslSw, AssignerRegularity.DstBslSw,
                                                                          AssignerRegularity.SrcBusSw, AssignerRegularity.DstBusSw,
                                                                          AssignerRegularity.DstABusSw, AssignerRegularity.DstBBusSw
        }
            .Where(IsPathAvailable)
            .Concat(Options.Options.HasTrackBusPaths ? new[] { AssignerRegularity.DstTrackBusSw } : new AssignerRegularity[0])
            .Concat(Options.Options.HasMixMinusPaths ? new[] { AssignerRegularity.DstMMSw } : new AssignerRegularity[0])
            .ToArray();

        /// <summary>
        /// Master switch that starts true; while it is false, InsertPane returns false for every
        /// pair.
        /// </summary>
        private readonly BookmarkLoaderRegistryTree allFollowingActive;

        //Type, AssignerFunctionType, Function
        private readonly Dictionary<AssignerRegularity, Dictionary<DiskFactoryRegistryTree, VectorOptionsRegistryTree>> controlFunctions =
            new Dictionary<AssignerRegularity, Dictionary<DiskFactoryRegistryTree, VectorOptionsRegistryTree>>();

        public TreeNodeDesignerRegistryTree()
        {
            // Create a function that the front panel "follow following" control can set to others
            this.allFollowingActive = new BookmarkLoaderRegistryTree("SwitchFollowingActive", AssignerRegularity.LedControl, 0, 0, this);

            Dictionary<DiskFactoryRegistryTree, VectorOptionsRegistryTree> followFunctions;
            string functionName;

            foreach (AssignerRegularity pathType in allAssTypes)
            {
                followFunctions = new Dictionary<DiskFactoryRegistryTree, VectorOptionsRegistryTree>();
                this.controlFunctions.Add(pathType, followFunctions);

                foreach (MenuItemRegistryTree assignerFunctionType in allTypes)
                {
                    foreach (MenuItemRegistryTree type in allTypes)
                    {
                        if (assignerFunctionType == type)
                            continue;

                        // Pressed Select with following Solo on SrcAslSw gives
                        // "SoloFollowsSelectSrcAslSw".
                        functionName = type + "Follows" + assignerFunctionType + pathType;

                        // Filter out the switch combinations that this path type doesn't support
                        if (!ImageEditorStubLoader.QuoteNode(pathType)
                            && (assignerFunctionType == MenuItemRegistryTree.Solo || type == MenuItemRegistryTree.Solo
                            || assignerFunctionType == MenuItemRegistryTree.Afl || type == MenuItemRegistryTree.Afl
                            || assignerFunctionType == MenuItemRegistryTree.Pfl || type == MenuItemRegistryTree.Pfl)
                            || !ImageEditorStubLoader.AllocateContext(pathType)
                            && (assignerFunctionType == MenuItemRegistryTree.Query || type == MenuItemRegistryTree.Query))
                        {
                            // Because && binds tighter than ||, a pair lands here when the path
                            // fails QuoteNode and either side is Solo, Afl or Pfl, or fails
                            // AllocateContext and either side is Query. Its read-only function is
                            // created with the LED On and is not kept in controlFunctions.
                            new ReadonlyLedAssignerFunction(functionName, AssignerRegularity.LedControl, 0,0, LedStatus.On);
                            continue;
                        }
                        // The key is (pressed, following). Each stored function starts false, so
                        // no following happens until one is turned on.
                        followFunctions.Add(new DiskFactoryRegistryTree(assignerFunctionType, type), 
                            new VectorOptionsRegistryTree(functionName, AssignerRegularity.LedControl, 0, 0, this));
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the following type should follow the pressed type on the given path type.
        /// </summary>
        /// <param name="refAndType">Type of the source.</param>
        /// <param name="type">The type.</param>
        /// <param name="pathType">Type of the path.</param>
        /// <returns></returns>
        public bool InsertPane(MenuItemRegistryTree refAndType, MenuItemRegistryTree type, AssignerRegularity pathType)
        {
            // Result stays false when the master is off, the path type is absent, or the pair was
            // unsupported or identical.
            bool result = false;
            Dictionary<DiskFactoryRegistryTree, VectorOptionsRegistryTree> functionTypeControl;
            if (this.allFollowingActive.NavigateLine.BoolValue && this.controlFunctions.TryGetValue(pathType, out functionTypeControl))
            {
                // A freshly built key matches the stored one because the struct compares by its
                // field values.
                var key = new DiskFactoryRegistryTree(refAndType, type);
                VectorOptionsRegistryTree cntrl;
                if (functionTypeControl.TryGetValue(key, out cntrl))
                    result = cntrl.NavigateLine.BoolValue;
            }

            return result;
        }

        /// <summary>
        /// The master and per-pair functions call this from UpdateHardware after their value
        /// changes. InsertPane reads their values on demand.
        /// </summary>
        public void LoadControl()
        {
        }

        /// <summary>
        /// Determines whether the specified path type is available.
        /// </summary>
        /// <param name="x">The path type.</param>
        /// <returns></returns>
        private static bool IsPathAvailable(AssignerRegularity x)
        {
            // A path type is kept when dry paths are enabled or when the path type is not dry.
            return Options.Options.HasDryPaths || !AssignerRegularityHelper.IsDry(x);
        }


        /// <summary>
        /// Pair key of pressed and following types. It overrides neither Equals nor GetHashCode, so
        /// dictionary matching uses the default value-type comparison of both fields.
        /// </summary>
        public struct DiskFactoryRegistryTree
        {
            private MenuItemRegistryTree _switchTypePressed;
            private MenuItemRegistryTree _switchTypeFollowing;

            /// <summary>
            /// Calling this() assigns both fields first, which the struct constructor needs before
            /// it can call the property setters.
            /// </summary>
            public DiskFactoryRegistryTree(MenuItemRegistryTree switchTypePressed, MenuItemRegistryTree switchTypeFollowing) : this()
            {
                this.SwitchTypePressed = switchTypePressed;
                this.SwitchTypeFollowing = switchTypeFollowing;
            }

            public MenuItemRegistryTree SwitchTypePressed
            {
                get { return this._switchTypePressed; }
                private set { this._switchTypePressed = value; }
            }

            public MenuItemRegistryTree SwitchTypeFollowing
            {
                get { return this._switchTypeFollowing; }
                private set { this._switchTypeFollowing = value; }
            }
        }
    }
}

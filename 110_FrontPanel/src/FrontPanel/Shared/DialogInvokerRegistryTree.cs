using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace FrontPanel.Shared
{
    /// <summary>
    /// Holds one SelectionListRegistryTree per switch type. When one type switches, it sets the
    /// other types configured to follow it.
    /// </summary>
    public class DialogInvokerRegistryTree
    {
        /// <summary>
        /// Decides from a switch's LED value whether following should be turned on.
        /// </summary>
        public delegate bool MenuItemSiteRegistryTree(LedValueEventArgs ledValueArgs);

        #region  PRIVATES
        private readonly TreeNodeDesignerRegistryTree allFollowingActive;
        private readonly AssignerRegularity assType;
        private readonly Dictionary<MenuItemRegistryTree, SelectionListRegistryTree> allFollowingControls = new Dictionary<MenuItemRegistryTree, SelectionListRegistryTree>();
        private readonly Dictionary<MenuItemRegistryTree, MenuItemSiteRegistryTree> dataControlGenerators = new Dictionary<MenuItemRegistryTree, MenuItemSiteRegistryTree>();
        #endregion

        #region CONSTRUCTORS
        public DialogInvokerRegistryTree(TreeNodeDesignerRegistryTree allFollowingActive, Dictionary<MenuItemRegistryTree, NetworkFunctionId> functionTypes)
        {
            this.allFollowingActive = allFollowingActive;
            // functionTypes must contain Select, or this throws KeyNotFoundException. Its
            // regularity is the path type used for every follow lookup.
            assType = functionTypes[MenuItemRegistryTree.Select].Regularity;

            // Create function for each of the source types
            foreach (var kvp in functionTypes)
            {
                MenuItemRegistryTree type = kvp.Key;
                NetworkFunctionId functionId = kvp.Value;
                allFollowingControls.Add(type, new SelectionListRegistryTree(type, functionId.Name, functionId.Regularity, functionId.Regular, functionId.Index, functionId.Location, this));
            }
        }
        #endregion

        /// <summary>
        /// The type that switched is skipped. Each other type is set only if the follow grid
        /// enables it for the pressed type on this path. Example: pressing Select sets Solo only
        /// when the SoloFollowsSelect function for this path is on.
        /// </summary>
        public void UnregisterEditor(MenuItemRegistryTree refAndType, bool turnOn, TileSwitchValueEventArgs.TileInfo originatingTileInfo)
        {
            // Find all of the functions that need to be set (ignore the source)
            foreach (var kvp in allFollowingControls)
            {
                MenuItemRegistryTree type = kvp.Key;
                if (type == refAndType)
                    continue;

                SelectionListRegistryTree paths = kvp.Value;

                if (!this.allFollowingActive.InsertPane(refAndType, type, assType))
                    continue;

                paths.SplitStore(turnOn, originatingTileInfo);
            }
        }

        /// <summary>
        /// Registers a delegate that decides whether the given type should be followed.
        /// </summary>
        /// <param name="type">The source type that is selected (when this control is pressed).</param>
        /// <param name="controlSwitchState">The delegate that returns whether the type should be followed.</param>
        public void InsertPane(MenuItemRegistryTree type, MenuItemSiteRegistryTree controlSwitchState)
        {
            // A later registration for the same type replaces the earlier one.
            dataControlGenerators[type] = controlSwitchState;
        }

        /// <summary>
        /// Gets the switch enable state for the specified type.
        /// </summary>
        /// <param name="type">The source type.</param>
        /// <param name="assState">The state of the switch LED.</param>
        /// <returns><code>true</code> if it should follow the type.</returns>
        public bool LoadControl(MenuItemRegistryTree type, LedValueEventArgs assState)
        {
            // With no delegate for the type, following turns on only when the LED is On. A null
            // LED value counts as off.
            MenuItemSiteRegistryTree follow = AssemblyResolverStubLoader.ConnectWindow<MenuItemRegistryTree, MenuItemSiteRegistryTree>(this.dataControlGenerators, type, null);
            return (follow == null) ? ((assState != null) && (assState.LedStatus == LedStatus.On)) : follow(assState);
        }
    }
}

/*
 * Base for the menu-building sites: it shares one placeholder function node and gives subclasses a
 * helper that makes an empty titled node to hang children on.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel {
    /// <summary>
    /// This is a base class for all menusites.
    /// </summary>
    internal abstract class DeviceTableToolboxSite {
        /// <summary>
        /// Created once when the type loads and shared by every caller; its item shows "None" with
        /// an empty function name.
        /// </summary>
        public static readonly MenuListNode variableMap = new FunctionMenuListNode(
            new SoftKeyFunctionMenuItem("None", string.Empty, default(AssignerRegularity), 0,
                0, AssignerFunctionLocation.AudioServer, false));

        public static MenuListNode ToggleDomain(string queryHeader) { return new MenuListNode(queryHeader, ""); }
    }
}

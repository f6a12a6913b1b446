/*
 * Flattens softkey choices from the root, Setup, Options, File Manager and Tools menus into one
 * enumeration whose members take implicit sequential values.
 */
namespace PRIRORA.NetworkTypes {

    /// <summary>
    /// Any softkey selection on any page is modeled as an
    /// enumeration in this class.
    /// </summary>
    public enum ScreenPageSoftkeyMenuSelection :
        int {
            /// <summary>
            /// Zero clears the selection, and each later member counts up by one from here, so
            /// inserting or reordering a member shifts the number of every member after it.
            /// </summary>
            ScreenPageResetMenuSelection = 0,

            /// <summary>
            /// Numbered 1 to 8, one above the matching ScreenPageMenuRootItem values, so a direct
            /// cast between the two enums lands on the wrong item.
            /// </summary>
            ScreenPageMenuRootItemChannelView,
            ScreenPageMenuRootItemSetup,
            ScreenPageMenuRootItemAutomation,
            ScreenPageMenuRootItemOverview,
            ScreenPageMenuRootItemEffects,
            ScreenPageMenuRootItemMatrix,
            ScreenPageMenuRootItemScreenQuery,
            ScreenPageMenuRootItemTools,

            /// <summary>
            /// Numbered 9 to 13 in an order unlike ScreenPageMenuSetupItem, with no Options or
            /// SystemPower entry.
            /// </summary>
            ScreenPageFullSetupItemConsoleConfiguration,
            ScreenPageFullSetupItemLayerManager,
            ScreenPageFullSetupItemIO,
            ScreenPageFullSetupItemMelleNor,
            ScreenPageFullSetupItemFileManager,

            ScreenPageFullSetupOptionsItemConsole,
            ScreenPageFullSetupOptionsItemSystem,
            ScreenPageFullSetupOptionsItemSurface,
            ScreenPageFullSetupOptionsItemUser,
            ScreenPageFullSetupOptionsItemUserKeys,
            ScreenPageFullSetupOptionsItemRemote,
            ScreenPageFullSetupOptionsItemNetwork,
            ScreenPageFullSetupOptionsItemDaw,
            ScreenPageFullSetupOptionsItemExternalControl,

            /// <summary>
            /// Showfiles comes last here (25) though it is first in
            /// ScreenPageMenuSetupFileManagerItem.
            /// </summary>
            ScreenPageFullSetupFileManagerItemPatchManager,
            ScreenPageFullSetupFileManagerItemPresets,
            ScreenPageFullSetupFileManagerItemShowfiles,

            /// <summary>
            /// The Tools entries end the range at 28.
            /// </summary>
            ScreenPageFullToolsItemTalkbackGroups,
            ScreenPageFullToolsItemSignalSwitcher,
            ScreenPageFullToolsItemEventManager,
        }
}

/*
 * Creates the generic per-console functions in one pass; the new objects are not stored anywhere,
 * so any lasting effect comes from their constructors, and the recall-protect function exists only
 * when its option flag is set.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.FrontPanel.Shared.Functions;
using PRIRORA.FrontPanel.Shared.Automation;

namespace PRIRORA.FrontPanel.Helper
{
    /// <summary>
    /// Instantiates all functions that the matrix needs 
    /// </summary>
    public static class AutomationGenericFunctionManager
    {
        /// <summary>
        /// Method to hookup all generic control functions.
        /// </summary>
        public static void MakeFunctions()
        {
            // The array holds label variants of growing length, here 3, 5 and 8 characters.
            new DisableNavigationGenericFunction("Cue Navigator Disable Gui Navigation", AssignerRegularity.PerConsole, 0, 0, new string[] { "Lck", "LkGui", "Lock Gui" });
            new DisableNavigationGenericFunction("Cue Navigator Disable Tile Navigation", AssignerRegularity.PerConsole, 0, 0, new string[] { "Dis", "DisTi", "Disable Tile" });
            new ShowSceneDetailsFunction("ShowSceneDetails", AssignerRegularity.PerConsole, 0, 0);

            if (Options.Options.HasAutomationRecallProtectMode)
            {
                new ChannelViewAutomationRecallProtectModeFunction("AutomationRecallProtectMode", AssignerRegularity.PerConsole, 0, 0);
            }
        }
    }
}

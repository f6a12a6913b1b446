/*
 * Lazily builds and caches a "Status Messages" menu of soft key status outputs. The first read of
 * StatusFunctionsBranch takes the lock and calls BuildStatusFunctions. That method always adds an
 * error status item and, when DSP PSU status messages are supported, adds four PSU items. The
 * option flag is read only during that first build.
 */
using PRIRORA.NetworkTypes;
using UI = PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.GUIUtils.Appearance;
using PRIRORA.UtilsLib;

namespace ViewModel
{
    /// <summary>
    /// Builds the status message soft key functions
    /// </summary>
    internal sealed class WindowDictionaryMenuItemManager : FunctionCollectionConditionSet
    {

        /// <summary>
        /// Cached branch root; stays null until the first StatusFunctionsBranch read.
        /// </summary>
        MenuListNode statusFunctions;
        readonly object syncRoot = new object();

        public WindowDictionaryMenuItemManager()
        {
        }

        /// <summary>
        /// Status Message Soft Key Monitors
        /// </summary>
        public MenuListNode StatusFunctionsBranch
        {
            get
            {
                // The lock makes concurrent first reads build the branch only once and return the
                // same instance.
                lock (syncRoot)
                {
                    if (statusFunctions == null)
                    {
                        BuildStatusFunctions();
                    }

                    return statusFunctions;
                }
            }
        }

        /// <summary>
        /// Creates the status messages menu branch.
        /// </summary>
        private void BuildStatusFunctions()
        {
            // Repeats the getter's null check, so a second call leaves the existing branch
            // unchanged instead of rebuilding it.
            if (statusFunctions == null)
            {
                statusFunctions = FunctionCollectionConditionSet.AttachStub("Status Messages");
                
                
                // The last argument is a longer description than the short label; the PSU items
                // below follow the same pattern of short label and long description.
                SoftKeyFunctionMenuItem errorStatus = new SoftKeyFunctionMenuItem("Error Status", @"StatusBarListenerOutput",
                    AssignerRegularity.Fixed, 0, 0, AssignerFunctionLocation.SoftKeyFunction, false, null, null, "Error Status Bar Message");
                statusFunctions.AddChild(new FunctionMenuListNode(errorStatus));

                // All four PSU items use Fixed regularity with regular 0 and differ only in
                // function name, label and description.
                if (Options.Options.SupportsDspPsuStatusMessages)
                {
                    // A
                    SoftKeyFunctionMenuItem psuADspA = new SoftKeyFunctionMenuItem("T-Engine 1 - PSU A", @"MainDspMainPsuOutput",
                    AssignerRegularity.Fixed, 0, 0, AssignerFunctionLocation.SoftKeyFunction, false, null, null, "Tempest Engine 1 - PSU A");
                    statusFunctions.AddChild(new FunctionMenuListNode(psuADspA));

                    // B
                    SoftKeyFunctionMenuItem psuBDspA = new SoftKeyFunctionMenuItem("T-Engine 1 - PSU B", @"MainDspBackupPsuOutput",
                        AssignerRegularity.Fixed, 0, 0, AssignerFunctionLocation.SoftKeyFunction, false, null, null, "Tempest Engine 1 - PSU B");
                    statusFunctions.AddChild(new FunctionMenuListNode(psuBDspA));

                    // A
                    SoftKeyFunctionMenuItem psuADspB = new SoftKeyFunctionMenuItem("T-Engine 2 - PSU A", @"BackupDspMainPsuOutput",
                        AssignerRegularity.Fixed, 0, 0, AssignerFunctionLocation.SoftKeyFunction, false, null, null, "Tempest Engine 2 - PSU A");
                    statusFunctions.AddChild(new FunctionMenuListNode(psuADspB));

                    // B
                    SoftKeyFunctionMenuItem psuBDspB = new SoftKeyFunctionMenuItem("T-Engine 2 - PSU B", @"BackupDspBackupPsuOutput",
                        AssignerRegularity.Fixed, 0, 0, AssignerFunctionLocation.SoftKeyFunction, false, null, null, "Tempest Engine 2 - PSU B");
                    statusFunctions.AddChild(new FunctionMenuListNode(psuBDspB));

                }
                

            }
        }
    }
}

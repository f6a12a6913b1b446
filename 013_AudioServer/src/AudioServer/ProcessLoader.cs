/*
 * A boolean function that starts false and exposes its state through a switch assigner labelled by
 * nextUri. It is stored in snapshots via the settings' AutoSection and linked across master and
 * slave grouping. Each hardware update calls DisableAssistant on the MenuSettings given to the
 * constructor.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ProcessLoader : BoolGenericFunction
    {
        private readonly MenuSettings     rootUserData;
        private static readonly   string[] nextUri   = {"Slv", "Slave"};
        private static readonly   BoolValueEventArgs       windowCount    = BoolValueEventArgs.GetBoolValueEventArgs(false);

        public ProcessLoader(string nameToken,
                             AssignerRegularity reasonCount, int syncObjectLength,
                             int        activeKeywords,
                             MenuSettings activeNames) : base(windowCount, false)
        {
            rootUserData = activeNames;
            
            // This uses rootUserData.AutoSection, so the assignment above must come first.
            SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, 
                                                           activeKeywords, nextUri, this),
                         new SnapshotStorageGenericStorage(this, rootUserData.AutoSection),
                         new LinkToMasterSlaveGenericGrouping(this));
        }

        private void DeployAssistant()           { }
        protected override void UpdateHardware() { rootUserData.DisableAssistant(); }
    }
}

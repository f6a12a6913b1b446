using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// The dynamics block's compressor auto make-up switch (written from AssistantStream, its
    /// caller), default off as the auto make-up switch of DynamicsSection.cs; a change recomputes
    /// the make-up gain through the block.
    /// </summary>
    internal class StoreSite : BoolGenericFunction
    {
        private readonly AssistantStream rootUserData;

        public StoreSite(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, AssistantStream activeNames)
            : base(BoolValueEventArgs.False, false)
        {
            this.rootUserData = activeNames;
            this.SetFunctions(
                new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, StandardLegends.DynAutoMakeUpGainLegends, this),
                new SnapshotStorageGenericStorage(this, this.rootUserData.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            this.rootUserData.ExitActivity();
        }
    }
}

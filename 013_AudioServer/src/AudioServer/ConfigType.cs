/*
 * Generate switch of a stereo ident generator block: a bool starting false, saved in the block's
 * snapshot section and linked across master/slave groups, whose hardware update makes the block
 * copy the state to its DSP process.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ConfigType : BoolGenericFunction
    {
        private readonly ConfigEventArgs block;
        private static readonly string[] legends = { "Gen", "Generate" };

        public ConfigType(string name, AssignerRegularity regularity, int regular, int index, ConfigEventArgs block)
            : base(BoolValueEventArgs.False)
        {
            this.block = block;
            SetFunctions(
                new SwitchGenericAssignerFunction(name, regularity, regular, index, legends, this),
                new SnapshotStorageGenericStorage(this, this.block.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            block.ReduceConfig();
        }
    }
}

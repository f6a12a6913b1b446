/*
 * Holds the gain option of a stereo ident generator block as an enum value starting at Off,
 * exposed as an assigner control, saved in the owning block's snapshot section and linked across
 * master/slave groups; every hardware update makes the block recompute its DSP gain.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class CommandProvider : EnumGenericFunction<StereoIdentGainOption>
    {
        private readonly ConfigEventArgs block;
        private static readonly string[] legends = { "Gain", "Gain Option" };
        private static readonly EnumValueEventArgs<StereoIdentGainOption> defaultValue = new EnumValueEventArgs<StereoIdentGainOption>(StereoIdentGainOption.Off);

        public CommandProvider(string name, AssignerRegularity regularity, int regular, int index, ConfigEventArgs block)
            : base(defaultValue)
        {
            this.block = block;
            SetFunctions(
                new EnumGenericAssignerFunction<StereoIdentGainOption>(name, regularity, regular, index, legends, this, DisplayAs.StereoIdentGainOption),
                new SnapshotStorageGenericStorage(this, this.block.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// The option only shifts the level, so the block rebuilds the whole gain from align level
        /// plus offset.
        /// </summary>
        protected override void UpdateHardware()
        {
            block.RegisterStream();
        }
    }
}

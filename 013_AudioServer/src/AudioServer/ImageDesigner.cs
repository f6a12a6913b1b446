/*
 * A boolean switch function whose value is held at true: every requested value is replaced by true
 * before it is applied. The constructor wires a switch-style assigner function, snapshot storage
 * bound to the processing block's AutoSection, and no grouping. Each hardware update is passed on
 * to the processing block's GenerateBitmap.
 */
using PRIRORA.OscControl;
using PRIRORA.OscControl.Assigner;
using PRIRORA.OscControl.Assigner.DbSoundscape;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
    /// <summary>
    /// Switch that enables the d&amp;b Soundscape object for a channel.
    /// </summary>
    internal class ImageDesigner : BoolGenericFunction
    {
        private readonly ComponentInvoker processingBlock;
        /// <summary>
        /// OSC parameter that enables the Soundscape path.
        /// </summary>
        public DeviceParameterId fontEnabled;

        public ImageDesigner(string name, AssignerRegularity regularity, int regular, string[] labels, ComponentInvoker processingBlock)
            : base(BoolValueEventArgs.True, false)
        {
            this.processingBlock = processingBlock;
            SetFunctions(new SwitchGenericAssignerFunction(new FunctionId(name, regularity, regular, 0),
                    labels, this), new SnapshotStorageGenericStorage(this, processingBlock.AutoSection),
                new NoGenericGrouping(this));
            // Records which Soundscape OSC parameter this switch stands for.
            fontEnabled = DbSoundscapeOscProtocol.SetPathEnableInt;
        }

        /// <summary>
        /// Both true and false requests come back as true, so the switch cannot be set to off
        /// through this path.
        /// </summary>
        protected override ValueEventArgs RestrictValue(ValueEventArgs requestedVal)
        {
            return BoolValueEventArgs.True;
        }

        protected override void UpdateHardware()
        {
            processingBlock.GenerateBitmap();
        }
    }
}

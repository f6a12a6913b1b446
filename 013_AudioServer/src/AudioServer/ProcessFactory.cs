/*
 * Cue button for a tone and cue trim block: an on/off switch that starts off, is saved in
 * snapshots and follows its master when grouped. A press refreshes the owning block's input
 * selection through CopyToolbox. TestServer sets the LED to red flashing while cue is active and
 * back to the default off look when it is not.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;



namespace AudioServer
{
    /// <summary>
    /// Generic Function implementation for the Cue button of a bus trim control block.
    /// </summary>
    internal class ProcessFactory : BoolGenericFunction
    {
        private readonly ContextTree controlBlock;
        private readonly SwitchGenericAssignerFunction switchFunction;
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;
        /// <summary>
        /// The owner passes this colour when it stores the function, so the cue button is green.
        /// </summary>
        public static LedColourType UpdateAspect { get { return LedColourType.Green; } }

        public ProcessFactory(string name,
            AssignerRegularity regularity,
            int index,
            int subIndex,
            ContextTree block,
            string[] legends)
            : base(defaultValue, false)
        {
            // Make a Switch GenericAssignerFunction
            SetFunctions(
                switchFunction = new SwitchGenericAssignerFunction(
                    name,
                    regularity,
                    index,
                    subIndex,
                    legends,
                    this),
                new SnapshotStorageGenericStorage(this, block.AutoSection),
                new BoolRelativeMasterSlaveGenericGrouping(this)
            );

            // The block is stored after SetFunctions, so UpdateHardware must not be called before
            // the constructor ends.
            controlBlock = block;
        }

        /// <summary>
        /// Red flashing with NotSet as the second colour, used only while cue is active.
        /// </summary>
        private static readonly SwitchGenericAssignerFunction.LedValue cueActiveLedValue =
            new SwitchGenericAssignerFunction.LedValue(LedStatus.Flash, LedColourType.Red, LedColourType.NotSet);

        protected override void UpdateHardware()
        {
            controlBlock.CopyToolbox();
        }

        public void TestServer(bool active)
        {
            // Only the middle LED state changes; the outer arguments are null.
            switchFunction.SetLedStates(null, active ? cueActiveLedValue : SwitchGenericAssignerFunction.DefaultOffLedValue, null);
        }
    }
}

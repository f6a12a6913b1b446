namespace PRIRORA.BulkIO.GenericControl.Functions
{
    using System;

    using PRIRORA.IODevice;
    using PRIRORA.SolraLor.GenericControl;
    using PRIRORA.NetworkTypes;
    using PRIRORA.TempestUtils;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Allows clients to determine if a hardware is fitted
    /// </summary>
    public class HardwareIsFittedAssignerFunction : OutputOnlyAssignerFunction
    {
        /// <summary>
        /// The hardware.
        /// </summary>
        private readonly HardwareObject hardware;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="HardwareIsFittedAssignerFunction">HardwareIsFittedAssignerFunction</see> class.
        /// </summary>
        /// <param name="functionId">The id of this function.</param>
        /// <param name="hardware">The hardware object.</param>
        public HardwareIsFittedAssignerFunction(FunctionId functionId, HardwareObject hardware)
            : base(functionId, DisplayAs.DisplayAsSwitch, ledState(hardware))
        {
            this.hardware = hardware;

            // Off a console the fitted state is never followed, and the LED stays on.
            if (IsOnConsole)
            {
                this.hardware.IsFittedChanged += this.OnIsFittedChanged;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the process runs, or pretends to run, on a console.
        /// </summary>
        private static bool IsOnConsole
        {
            get { return ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole; }
        }

        /// <summary>
        /// Inspects the physical state of a <see cref="HardwareObject"/>
        /// </summary>
        /// <param name="hardwareObject">
        /// a <see cref="HardwareObject"/>
        /// </param>
        /// <returns>
        /// Value tracks hardware's <see cref="HardwareObject.IsFitted"/> state
        /// </returns>
        private static LedValueEventArgs ledState(HardwareObject hardwareObject)
        {
            PriroraAssert.Assert(hardwareObject != null, "hardwareObject != null");

            // The LED is reported Off only on a console, real or pretended, and only when the
            // hardware is not fitted; in every other case it is On.
            if (IsOnConsole && !hardwareObject.IsFitted)
            {
                return LedValueEventArgs.Off;
            }

            return LedValueEventArgs.On;
        }

        /// <summary>
        /// Gets invoked when the HardwareComponent's IsFitted property changes.<br />
        /// Sends the updated LED state to the displays.
        /// </summary>
        /// <param name="sender">The HardwareComponent that changed.</param>
        /// <param name="e">Required arguments of the event. Not used in this implementation.</param>
        private void OnIsFittedChanged(object sender, EventArgs e)
        {
            this.SendToDisplays(ledState(this.hardware));
        }
    }
}

using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;
using PRIRORA.Severity;
using System.Diagnostics;

namespace GraphicsAssigner
{
    /// <summary>
    /// Handles the bank select block, which changes the history bank shown on the touch panel. This class simply joins the press/release
    /// functions along with some displays for the bank call assigned to it.
    /// 
    /// Also changes the tile called bar to red/green when the block is assigned to. The parent changes the block assignment status from
    /// yellow to green (assigned) and red (blocked)
    /// </summary>
    internal class TeltanexInfoEditorSerializer
    {
        /// <summary>
        /// The Trace severity tracing object
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("BankSelectionBlock");

        /// <summary>
        /// Shared immutable display values, built once rather than on every toggle.
        /// </summary>
        private static readonly InverseTileBitmapDisplayValueEventArgs invertBitmapOn = new
            InverseTileBitmapDisplayValueEventArgs(true);

        private static readonly InverseTileBitmapDisplayValueEventArgs invertBitmapOff = new
            InverseTileBitmapDisplayValueEventArgs(false);

        /// <summary>
        /// Slow green flashing marks a swap bank assignment that is held and not yet released.
        /// </summary>
        private static readonly LedValueEventArgs swapBankPressedLed = LedValueEventArgs.Create(LedStatus.Flash, LedColourType.Green, LedColourType.Orange);

        private static readonly LedValueEventArgs ledOff = LedValueEventArgs.Off;

        /// <summary>
        /// Starts false, so the first call with false sends nothing to the displays.
        /// </summary>
        private bool invertCallDisplay;

        private readonly ReadonlyLedAssignerFunction bankColour;

        private readonly StringDisplayAssignerFunction bankName;

        private readonly PressReleaseFunction bankCall;

        private readonly PressReleaseFunction assignSwapBank;

        private readonly LayerSelectionBlock blockManager;

        private readonly int smartIndex;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="blockManager"></param>
        /// <param name="mainAssigner"></param>
        /// <param name="smartIndex"></param>
        public TeltanexInfoEditorSerializer(LayerSelectionBlock blockManager, int mainAssigner, int smartIndex)
        {
            this.blockManager = blockManager;
            this.smartIndex = smartIndex;

            bankColour = new ReadonlyLedAssignerFunction("BankColor", AssignerRegularity.PerBay, mainAssigner, smartIndex, LedStatus.Off);
            bankName = new StringDisplayAssignerFunction("BankName", AssignerRegularity.PerBay, mainAssigner, smartIndex);

            bankCall = new PressReleaseFunction("BankCall", AssignerRegularity.PerBay, mainAssigner, smartIndex);
            bankCall.AddLegend("Call");
            // The handler is added with += here but assigned with = for the swap functions,
            // replacing any earlier handler.
            bankCall.OnPressed += BankCallPressed;

            assignSwapBank = new PressReleaseFunction("AssignSwapBank", AssignerRegularity.PerBay, mainAssigner, smartIndex);
            assignSwapBank.OnPressed = SwapBankPressed;
            assignSwapBank.OnReleased = SwapBankReleased;

            // Init
            SelectProject();
        }

        internal void LoadAssistant(bool invert)
        {
            TeltanexInfoEditorSerializer.trace.TraceEvent(TraceEventType.Verbose, 0,
                                          "InvertCallDisplayBitmap set state: {0} member state:{1}", invert, invertCallDisplay);

            // Only a real change sends the bitmap, so repeating the same state costs no display
            // traffic.
            if (invertCallDisplay != invert)
            {
                invertCallDisplay = invert;

                // Update the colour bar state
                bankName.SendToDisplays(invertCallDisplay ? invertBitmapOn : invertBitmapOff);
            }
        }


        /// <summary>
        /// Disable the block
        /// </summary>
        public void SelectProject()
        {
            TeltanexInfoEditorSerializer.trace.TraceEvent(TraceEventType.Verbose, 0, "Bank selection block {0} disabled", this.smartIndex);

            // Output validity is unset before the LED is sent off, so the key shows as unassigned
            // and not just dark.
            bankColour.SetOutputValidity(OutputValidity.OutputInvalid, true);
            bankColour.SendToDisplays(ledOff);

            bankCall.SetOutputValidity(OutputValidity.OutputInvalid, true);
            // Presses on a disabled block are ignored, so BankCallPressed cannot reach the block
            // manager for an empty bank.
            bankCall.SetInputValidity(InputValidity.InputInvalid, true);
            // An empty string clears the name left from the last bank.
            bankName.SendToDisplays(new TextValueEventArgs(string.Empty));

            assignSwapBank.SetValidity(false);
        }

        /// <summary>
        /// Enable the block with the given bank colour and name
        /// </summary>
        /// <param name="colour"></param>
        /// <param name="name"></param>
        /// <param name="swapDisabled"></param>
        public void QuoteTreeNode(LedColourType colour, string name, bool swapDisabled)
        {
            TeltanexInfoEditorSerializer.trace.TraceEvent(TraceEventType.Verbose, 0, "Bank selection block {0} enabled", this.smartIndex);

            bankColour.SetOutputValidity(OutputValidity.OutputValid, true);
            // The bank colour is the main LED colour, with amber as the second colour.
            bankColour.SendToDisplays(LedValueEventArgs.Create(LedStatus.On, colour, LedColourType.Orange));

            bankCall.SetOutputValidity(OutputValidity.OutputValid, true);
            bankCall.SetInputValidity(InputValidity.InputValid, true);
            bankName.SendToDisplays(new TextValueEventArgs(name));

            // Swap is enabled only when the caller does not disable it, even though the block
            // itself is enabled.
            assignSwapBank.SetValidity(!swapDisabled);
        }

        /// <summary>
        /// Tell touch panels to switch on/off the bank call button
        /// </summary>
        /// <param name="selected"></param>
        public void QuoteResource(bool selected)
        {
            TeltanexInfoEditorSerializer.trace.TraceEvent(TraceEventType.Verbose, 0, "Bank call {0} selected set to {1}", this.smartIndex, selected);

            bankCall.SendToDisplays(selected ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        private void BankCallPressed()
        {
            TeltanexInfoEditorSerializer.trace.TraceEvent(TraceEventType.Verbose, 0, "Bank call {0} pressed", this.smartIndex);

            // The block manager is passed this block's index, not a bank id.
            blockManager.UncheckReference(this.smartIndex);
        }

        private void SwapBankPressed()
        {
            TeltanexInfoEditorSerializer.trace.TraceEvent(TraceEventType.Verbose, 0, "Bank call {0} assigned to swap bank", this.smartIndex);

            // The manager is told first, then the LED starts flashing to show the press.
            blockManager.CheckWindow(this.smartIndex);

            assignSwapBank.SendToDisplays(swapBankPressedLed);
        }

        private void SwapBankReleased()
        {
            // The manager gets no index on release; it must keep track of which block was pressed.
            blockManager.AssignSwapBankReleased();
        }
    }
}

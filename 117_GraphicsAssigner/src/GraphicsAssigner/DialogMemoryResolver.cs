/*
 * Drives the four assigner functions of one bank selection block: a bank colour LED, a bank name
 * text display, a bank call switch and an assign-swap-bank switch. The owning LayerSelectionBlock
 * enables the block with a colour and name through JoinMemory, disables it through CheckAddin,
 * marks it selected through SaveView and inverts its name bitmap through FindCommand. Presses on
 * the call and swap switches are passed back to the block together with this bank's index. Every
 * block starts disabled, because the constructor ends by calling CheckAddin.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System.Diagnostics;

namespace GraphicsAssigner
{
    /// <summary>
    ///     Controls all functions in a bank selection block.
    /// </summary>
    internal class DialogMemoryResolver
    {
        #region Constructor

        /// <summary>
        /// Last inversion state sent to the name display. FindCommand compares against it so the
        /// bitmap is sent only on a change. Because it starts false, a first request for a normal
        /// bitmap sends nothing.
        /// </summary>
        private bool isCallDisplayInverted;
        private readonly ReadonlyLedAssignerFunction bankColour;
        private readonly StringDisplayAssignerFunction bankName;
        private readonly PressReleaseFunction bankCall;
        private readonly PressReleaseFunction assignSwapBank;
        private readonly LayerSelectionBlock layerSelectionBlock;
        private readonly int bankIndex;

        public DialogMemoryResolver(LayerSelectionBlock block, int regular, int index)
        {
            this.layerSelectionBlock = block;
            this.bankIndex = index;
            bankColour = new ReadonlyLedAssignerFunction("BankColor",
                AssignerRegularity.Free2, regular, index,
                LedStatus.Off);
            bankName = new StringDisplayAssignerFunction("BankName",
                AssignerRegularity.Free2, regular,
                index);

            bankCall = new PressReleaseFunction("BankCall",
                    AssignerRegularity.Free2, regular, index);
            bankCall.AddLegend("Call");
            bankCall.OnPressed += OnBankCallPressed;

            assignSwapBank = new PressReleaseFunction("AssignSwapBank",
                AssignerRegularity.Free2, regular, index);
            // Setting these handlers with = replaces any handler held before, whereas the call
            // switch handler is added with +=.
            assignSwapBank.OnPressed = OnAssignSwapBankPressed;
            assignSwapBank.OnReleased = OnAssignSwapBankReleased;

            CheckAddin();
        }

        #endregion

        #region Private

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("BankSelectionBlock");

        /// <summary>
        /// Static instances shared by every block, reused instead of building a new value on each
        /// send.
        /// </summary>
        private static readonly InverseTileBitmapDisplayValueEventArgs invertedBitmap =
            new InverseTileBitmapDisplayValueEventArgs(true);

        private static readonly InverseTileBitmapDisplayValueEventArgs normalBitmap =
            new InverseTileBitmapDisplayValueEventArgs(false);

        private static readonly LedValueEventArgs swapBankPressedLed = new LedValueEventArgs(LedStatus.Flash, LedColourType.Green);
        private static readonly LedValueEventArgs disabledLed = LedValueEventArgs.Off;

        #endregion

        #region Our inputs (called from the Block)

        internal void FindCommand(bool inverted)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0,
                "InvertCallDisplayBitmap set state: {0} member state:{1}", inverted, this.isCallDisplayInverted);
            if (this.isCallDisplayInverted != inverted)
            {
                this.isCallDisplayInverted = inverted;
                bankName.SendToDisplays(this.isCallDisplayInverted ? invertedBitmap : normalBitmap);
            }
        }

        #endregion

        #region Our outputs (call the Block)

        /// <summary>
        ///     Disables this bank selection block.
        /// </summary>
        public void CheckAddin()
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Bank selection block {0} disabled", this.bankIndex);
            // Output and input are made invalid and the LED is cleared, so a disabled call switch
            // neither lights nor accepts presses.
            bankColour.SetOutputValidity(OutputValidity.Invalid, true);
            bankColour.SendToDisplays(disabledLed);
            bankCall.SetOutputValidity(OutputValidity.Invalid, true);
            bankCall.SetInputValidity(InputValidity.Invalid, true);
            // An empty text clears the bank name.
            bankName.SendToDisplays(new TextValueEventArgs(string.Empty));
            assignSwapBank.SetValidity(false);
        }

        /// <summary>
        ///     Enables bank selection block for selection.
        /// </summary>
        public void JoinMemory(LedColourType colour, string name, bool isSwapBank)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Bank selection block {0} enabled", this.bankIndex);
            bankColour.SetOutputValidity(OutputValidity.Valid, true);
            bankColour.SendToDisplays(new LedValueEventArgs(LedStatus.On, colour));
            bankCall.SetOutputValidity(OutputValidity.Valid, true);
            bankCall.SetInputValidity(InputValidity.Valid, true);
            bankName.SendToDisplays(new TextValueEventArgs(name));
            // The swap switch is made valid only for a bank that is not already the swap bank.
            assignSwapBank.SetValidity(!isSwapBank);
        }

        public void SaveView(bool selected)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Bank call {0} selected set to {1}", this.bankIndex, selected);
            // Selection is shown on the call switch LED as plain On or Off, while the bank colour
            // stays on the colour LED.
            bankCall.SendToDisplays(selected ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        #endregion

        #region Events sent from switches

        private void OnBankCallPressed()
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Bank call {0} pressed", this.bankIndex);
            // The block decides what a call does; this class only reports which bank was pressed.
            layerSelectionBlock.CloseStub(this.bankIndex);
        }

        private void OnAssignSwapBankPressed()
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Bank call {0} assigned to swap bank", this.bankIndex);
            layerSelectionBlock.ResolveDomain(this.bankIndex);
            // The swap switch flashes green once pressed. On release the block is told, but no LED
            // change is sent from here.
            assignSwapBank.SendToDisplays(swapBankPressedLed);
        }

        private void OnAssignSwapBankReleased()
        {
            layerSelectionBlock.AssignSwapBankReleased();
        }

        #endregion
    }
}

namespace GraphicsAssigner
{
    using PRIRORA.AssignerLib;
    using PRIRORA.DisplayUtils;
    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    ///     Provides support for bank selection block
    /// </summary>
    internal class AspectServiceMethodTree
    {
        /// <summary>
        ///     Whether the call display bitmap is inverted.
        /// </summary>
        private bool invertCallDisplay;

        #region Fields

        /// <summary>
        ///     The preview bank leds function.
        /// </summary>
        private readonly
            ReadonlyLedAssignerFunction bankLedFunction;

        /// <summary>
        ///     The display function.
        /// </summary>
        private readonly
            StringDisplayAssignerFunction displayFunction;

        /// <summary>
        ///     The call function.
        /// </summary>
        private readonly
            PressReleaseFunction
                callFunction;

        /// <summary>
        ///     The assign function.
        /// </summary>
        private readonly
            PressReleaseFunction
                assignFunction;

        /// <summary>
        ///     The selection manager.
        /// </summary>
        private readonly
            LayerSelectionBlock selectionManager;

        /// <summary>
        ///     The id.
        /// </summary>
        private readonly int id;

        #endregion

        /// <summary>
        ///     Initialises a new instance of the BankSelectionBlock class with the specified bank, field,
        ///     selection manager, control and function identifiers.
        /// </summary>
        /// <param name="selectionManager">
        ///     The selection manager.
        /// </param>
        /// <param name="bank">
        ///     The bank function identifier.
        /// </param>
        /// <param name="id">
        ///     The id.
        /// </param>
        public AspectServiceMethodTree(LayerSelectionBlock selectionManager, int bank, int id)
        {
            // The id identifies this block to the selection manager, both in logs and when calling
            // EnableSelection and IncreaseForm.
            this.selectionManager = selectionManager;
            this.id = id;

            // All four functions share the same bank and id, so they are assigned as one block.
            this.bankLedFunction
                = new ReadonlyLedAssignerFunction(
                    "BankColor",
                    AssignerRegularity.Bank,
                    bank,
                    id,
                    LedStatus.Off);
            this.displayFunction
                = new StringDisplayAssignerFunction(
                    "BankName",
                    AssignerRegularity.Bank,
                    bank,
                    id);

            this.callFunction
                = new PressReleaseFunction("BankCall", AssignerRegularity.Bank, bank, id);
            callFunction.AddLegend("Call");
            // The call key only reacts to presses; a release does nothing.
            callFunction.OnPressed += OnCallPressed;

            this.assignFunction
                = new PressReleaseFunction(
                    "AssignSwapBank",
                    AssignerRegularity.Bank,
                    bank,
                    id);
            // These are plain assignments instead of +=, so any handler already set on
            // assignFunction is replaced.
            this.assignFunction.OnPressed = OnAssignSwapBankPressed;
            this.assignFunction.OnReleased = OnAssignSwapBankReleased;

            // Every block starts disabled, with the LED off and the name blank, until CloneOutline
            // supplies a colour and a name.
            this.ListStream();
        }

        private static readonly SeverityTraceSource traceSource
            = new SeverityTraceSource("BankSelectionBlock");

        #region Constants

        /// <summary>
        ///     The display true display event args.
        /// </summary>
        private static readonly InverseTileBitmapDisplayValueEventArgs displayTrueArgs
            = new InverseTileBitmapDisplayValueEventArgs(true);

        /// <summary>
        ///     The display false display event args.
        /// </summary>
        private static readonly InverseTileBitmapDisplayValueEventArgs displayFalseArgs
            = new InverseTileBitmapDisplayValueEventArgs(false);

        /// <summary>
        ///     The on event args.
        /// </summary>
        private static readonly LedValueEventArgs onArgs
            = LedValueEventArgs.Create(LedStatus.Flashing, LedColourType.Red, LedColourType.Colour);

        /// <summary>
        ///     The off event args.
        /// </summary>
        private static readonly LedValueEventArgs offArgs
            = LedValueEventArgs.Off;

        #endregion 

        #region Methods

        /// <summary>
        ///     Called when display changed.
        /// </summary>
        /// <param name="invert">
        ///     True or false.
        /// </param>
        internal void CleanClient(bool invert)
        {
            traceSource.TraceEvent(
                System.Diagnostics.TraceEventType.Verbose,
                (int)TraceId.Default,
                "InvertCallDisplayBitmap set state: {0} member state:{1}",
                invert,
                this.invertCallDisplay);
            // Nothing is sent when the state has not changed, so repeated calls with the same
            // value cause no extra display traffic.
            if (this.invertCallDisplay == invert)
            {
                return;
            }

            this.invertCallDisplay = invert;
            // The inverted state is sent to the name display, not the call key.
            this.displayFunction.SendToDisplays(this.invertCallDisplay ? displayTrueArgs : displayFalseArgs);
        }

        /// <summary>
        ///     Disable bank selection block
        /// </summary>
        public void ListStream()
        {
            traceSource.TraceEvent(
                System.Diagnostics.TraceEventType.Verbose,
                (int)TraceId.Default,
                "Bank selection block {0} disabled",
                this.id);

            // Turn off function validity
            this.bankLedFunction.SetOutputValidity(OutputValidity.Invalid);
            // The LED is turned off as well as invalidated, so a stale colour is not left lit.
            this.bankLedFunction.SendToDisplays(offArgs);
            this.callFunction.SetOutputValidity(OutputValidity.Invalid);
            // The call key becomes invalid for both input and output, so presses on a disabled
            // block never reach OnCallPressed.
            this.callFunction.SetInputValidity(InputValidity.Invalid);
            // The name is blanked so an old bank name does not remain on a disabled block.
            this.displayFunction.SendToDisplays(new TextValueEventArgs(string.Empty));
            this.assignFunction.SetValidity(false);
        }

        /// <summary>
        ///     Enable bank selection block.
        /// </summary>
        /// <param name="colour">
        ///     The bank colour.
        /// </param>
        /// <param name="bankName">
        ///     The bank name.
        /// </param>
        /// <param name="assignDisabled">
        ///     Whether assignment to the swap bank is disabled.
        /// </param>
        public void CloneOutline(LedColourType colour, string bankName, bool assignDisabled)
        {
            traceSource.TraceEvent(
                System.Diagnostics.TraceEventType.Verbose,
                (int)TraceId.Default,
                "Bank selection block {0} enabled",
                this.id);

            // Send validity
            this.bankLedFunction.SetOutputValidity(OutputValidity.On);
            // The LED is lit steady in the bank colour, in contrast with the flashing red used
            // while a swap assignment is held.
            this.bankLedFunction.SendToDisplays(
                LedValueEventArgs.Create(
                    LedStatus.On,
                    colour,
                    LedColourType.Colour));

            this.callFunction.SetOutputValidity(OutputValidity.On);
            // Input is enabled again so the call key can select this bank once more.
            this.callFunction.SetInputValidity(InputValidity.On);
            this.displayFunction.SendToDisplays(new TextValueEventArgs(bankName));
            // The assign key is valid only when swap assignment is allowed for this bank.
            this.assignFunction.SetValidity(!assignDisabled);
        }

        /// <summary>
        ///     Set selected call.
        /// </summary>
        /// <param name="selected">
        ///     If the bank is selected.
        /// </param>
        public void OrderMenu(bool selected)
        {
            traceSource.TraceEvent(
                System.Diagnostics.TraceEventType.Verbose,
                (int)TraceId.Default,
                "Bank call {0} selected set to {1}",
                this.id,
                selected);
            // The call LED only shows whether this bank is selected; it is changed here and never
            // set by a press.
            this.callFunction.SendToDisplays(selected ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        #endregion

        #region Private Methods

        /// <summary>
        ///     Process bank selection block selection
        /// </summary>
        private void OnCallPressed()
        {
            traceSource.TraceEvent(
                System.Diagnostics.TraceEventType.Verbose,
                (int)TraceId.Default,
                "Bank call {0} pressed",
                this.id);

            // Selection is handed to the shared manager, which is then responsible for lighting or
            // clearing each block's call LED.
            this.selectionManager.EnableSelection(this.id);
        }

        /// <summary>
        ///     Process bank selection block selection
        /// </summary>
        private void OnAssignSwapBankPressed()
        {
            traceSource.TraceEvent(
                System.Diagnostics.TraceEventType.Verbose,
                (int)TraceId.Default,
                "Bank call {0} assigned to swap bank",
                this.id);

            // The manager is told first, then the assign key flashes red while it is held down.
            this.selectionManager.IncreaseForm(this.id);

            // Update the call LED
            this.assignFunction.SendToDisplays(onArgs);
        }

        /// <summary>
        ///     The switch manager assign bank release.
        /// </summary>
        private void OnAssignSwapBankReleased()
        {
            // Releasing the key is reported without an id, and this handler sends no LED change of
            // its own.
            this.selectionManager.AssignSwapBankReleased();
        }

        #endregion
    }
}

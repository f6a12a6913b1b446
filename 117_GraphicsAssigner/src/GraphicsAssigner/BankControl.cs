using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.GraphicsAssignerLib;

namespace GraphicsAssigner
{
    /// <summary>
    /// BankInfoBlock consisting of assigner function blocks: bank name, bank colour, bank
    /// call, and assign swap bank.
    /// </summary>
    public class BankControl
    {
        #region Fields

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("BankSelectionBlock");

        /// <summary>
        /// Shared instances, so repeated inversions do not allocate new display values.
        /// </summary>
        private static readonly InverseTileBitmapDisplayValueEventArgs invertedBitmap = new InverseTileBitmapDisplayValueEventArgs(true),
            normalBitmap = new InverseTileBitmapDisplayValueEventArgs(false);

        private static readonly LedValueEventArgs swapAssignedLed = LedValueEventArgs.Create(LedStatus.FastFlash, LedColourType.Red, LedColourType.NotSet);

        private static readonly LedValueEventArgs ledOff = LedValueEventArgs.Off;

        private bool invertCallDisplay;
        #endregion Fields

        #region Member functions

        #region Constructors

        public BankControl(LayerSelectionBlock selectionBlock, int regular, int index)
        {
            layerSelectionBlock = selectionBlock;
            blockIndex = index;

            bankColourFunction = new ReadonlyLedAssignerFunction("BankColor", AssignerRegularity.PerBay, regular, index);
            bankNameFunction = new StringDisplayAssignerFunction("BankName", AssignerRegularity.PerBay, regular, index);
            bankCallFunction = new PressReleaseFunction("BankCall", AssignerRegularity.PerBay, regular, index);
            bankCallFunction.AddLegend ("Call");
            bankCallFunction.OnPressed += BankCallPressed;
            assignSwapBankFunction = new PressReleaseFunction("AssignSwapBank",  AssignerRegularity.PerBay, regular, index);
            // Plain assignment replaces any earlier handler, whereas the call function uses +=.
            assignSwapBankFunction.OnPressed = AssignSwapBankPressed;
            assignSwapBankFunction.OnReleased = SwapReleased;

            // Every block starts disabled: no colour, call or swap display and no call input,
            // until Enable is called.
            SetEmpty();
        }

        #endregion Constructors

        /// <summary>
        /// Invert or restore the bitmap of the bank name display.
        /// </summary>
        /// <param name="state">True if the bank name display is to be inverted.</param>
        internal void SetInvertLcdDisplay(bool state)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "InvertCallDisplayBitmap set state: {0} member state:{1}", state, invertCallDisplay);
            // Sends to the display only when the state changes, so repeated calls with the same
            // state do not resend the bitmap.
            if (invertCallDisplay != state)
            {
                invertCallDisplay = state;
                // invertCallDisplay starts false, so the first call with false sends nothing even
                // though the display has never been set.
                bankNameFunction.SendToDisplays(invertCallDisplay ? invertedBitmap : normalBitmap);
            }
        }

        /// <summary>
        /// The selection mode of our root group means we not allowed to do bank select so
        /// disable this block.
        /// </summary>
        public void SetEmpty()
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Bank selection block {0} disabled", blockIndex);
            // Hides the colour and turns its LED off, so the tile does not keep showing the last
            // bank's colour.
            bankColourFunction.SetOutputValidity(OutputValidity.OutputInvalid, true);
            bankColourFunction.SendToDisplays(ledOff);
            bankCallFunction.SetOutputValidity(OutputValidity.OutputInvalid, true);
            // Input becomes internal-only so a call press on a disabled block does not select a
            // bank.
            bankCallFunction.SetInputValidity(InputValidity.InputInvalid, true);
            bankNameFunction.SendToDisplays(new TextValueEventArgs(string.Empty));
            assignSwapBankFunction.SetValidity(false);
        } // SetEmpty()

        /// <summary>
        /// Update our functions colour and call with the specified colour and call.  And display our information.
        /// </summary>
        /// <param name="colour">The colour for our bank colour function.</param>
        /// <param name="call">The call for our bank call function.</param>
        /// <param name="disableSwap">True if the assign swap bank function is to be invalid.</param>
        public void SetBank(LedColourType colour, string call, bool disableSwap)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Bank selection block {0} enabled", blockIndex);
            bankColourFunction.SetOutputValidity(OutputValidity.OutputValid, true);
            bankColourFunction.SendToDisplays(LedValueEventArgs.Create (LedStatus.On, colour, LedColourType.NotSet));
            bankCallFunction.SetOutputValidity(OutputValidity.OutputValid, true);
            bankCallFunction.SetInputValidity(InputValidity.InputValid, true);
            bankNameFunction.SendToDisplays(new TextValueEventArgs(call));
            assignSwapBankFunction.SetValidity (!disableSwap);
        }

        /// <summary>
        /// Display our identification on the bank call tile.
        /// </summary>
        /// <param name="selected">True if our bank is selected.</param>
        public void SetCalled(bool selected)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Bank call {0} selected set to {1}", blockIndex, selected);
            bankCallFunction.SendToDisplays(selected ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        #endregion Member functions
        /// <summary>
        /// Copy our identification to the currently selected bank.
        /// </summary>
        private void BankCallPressed()
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Bank call {0} pressed", blockIndex);
            layerSelectionBlock.CallBank(blockIndex);
        }

        /// <summary>
        /// Assign our identification to the swap bank.
        /// </summary>
        private void AssignSwapBankPressed()
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Bank call {0} assigned to swap bank", blockIndex);
            // The fast-flashing red LED marks this bank as assigned to swap until something else
            // updates that display.
            layerSelectionBlock.SetSwappedLayerBankSelection(blockIndex);
            assignSwapBankFunction.SendToDisplays(swapAssignedLed);
        }

        /// <summary>
        /// Notify the logic that we the assign swap bank button got released, and we need
        /// to copy the swap bank over to the bank selection bank as if the user just
        /// selected the swap bank.
        /// </summary>
        private void SwapReleased()
        {
            // The press marks the swap bank; the release is what makes it take effect in the layer
            // selection block.
            layerSelectionBlock.AssignSwapBankReleased();
        } // SwapReleased()

        #region Private member variables

        /// <summary>
        /// The layer select block that this is a part of.
        /// </summary>
        private readonly LayerSelectionBlock layerSelectionBlock;

        /// <summary>
        /// The index of this block.
        /// </summary>
        private readonly int blockIndex;

        /// <summary>
        /// The function assigned to select the bank, or NoFunction
        /// </summary>
        private readonly PressReleaseFunction bankCallFunction;

        /// <summary>
        /// The function assigned to assign the swap bank.
        /// </summary>
        private readonly PressReleaseFunction assignSwapBankFunction;

        /// <summary>
        /// The bank colour function which we use to provide visual identification
        /// from elsewhere in the GUI.
        /// </summary>
        private readonly ReadonlyLedAssignerFunction bankColourFunction;

        /// <summary>
        /// The bank call function which we use to provide visual identification
        /// from elsewhere in the GUI.
        /// </summary>
        private readonly StringDisplayAssignerFunction bankNameFunction;

        #endregion Private member variables
    } // BankControl
} // GraphicsAssigner

/*
 * Creates four per-console functions for one bank slot, each using the given regular with the bank
 * index as its index: a read-only colour LED, a name display, a Call press function and an
 * AssignSwapBank press function. The slot starts disabled. AddXmlFile enables it with a colour and
 * a name, and ViewDialog disables it again. IncreaseConnection lights or clears the Call LED, and
 * ClosePage flips the name display between inverse bitmaps. Presses and releases go back to the
 * owning LayerSelectionBlock, with this bank index passed for Call presses and swap-bank presses.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace GraphicsAssigner
{
    internal class MenuItemContextConditionSet
    {
        // Turns on indicator if the memberBank is the current one
        private static readonly SeverityTraceSource _menuItemBlockEvaluator = new SeverityTraceSource("BankSelectionBlock");
        /// <summary>
        /// These display values are shared by every instance and reused, instead of being rebuilt
        /// on each call.
        /// </summary>
        private static readonly InverseTileBitmapDisplayValueEventArgs _enabledBitmapDisplayValueEventArgs = new InverseTileBitmapDisplayValueEventArgs(true);
        private static readonly InverseTileBitmapDisplayValueEventArgs _disabledBitmapDisplayValueEventArgs = new InverseTileBitmapDisplayValueEventArgs(false);
        private static readonly LedValueEventArgs _bankAssigningArgs = LedValueEventArgs.Create(LedStatus.Flash, LedColourType.Yellow);
        private static readonly LedValueEventArgs _disabledArgs = LedValueEventArgs.Off;
        /// <summary>
        /// Starts false, so a first ClosePage(false) sends nothing. Only a change of state reaches
        /// the display.
        /// </summary>
        private bool _lastInverseState;
        private readonly ReadonlyLedAssignerFunction _bankColorFunction;
        private readonly StringDisplayAssignerFunction _bankNameFunction;
        private readonly PressReleaseFunction _bankCallFunction;
        private readonly PressReleaseFunction _assignSwapBankFunction;
        private readonly LayerSelectionBlock _selectionBlock;
        private readonly int _bankIndex;

        public MenuItemContextConditionSet(LayerSelectionBlock selectionBlock, int regular, int bankIndex)
        {
            _selectionBlock = selectionBlock;
            _bankIndex = bankIndex;
            _bankColorFunction = new ReadonlyLedAssignerFunction(
                "BankColor",
                AssignerRegularity.PerConsole,
                regular, bankIndex, LedStatus.Off);

            _bankNameFunction = new StringDisplayAssignerFunction(
                "BankName",
                AssignerRegularity.PerConsole,
                regular, bankIndex);

            _bankCallFunction = new PressReleaseFunction(
                "BankCall",
                AssignerRegularity.PerConsole,
                regular,
                bankIndex);
            _bankCallFunction.AddLegend("Call");
            // Call adds its handler with +=, while AssignSwapBank assigns its handlers with =,
            // which replaces any handler already set.
            _bankCallFunction.OnPressed += BankCall_Pressed;
            _assignSwapBankFunction = new PressReleaseFunction(
                "AssignSwapBank",
                AssignerRegularity.PerConsole,
                regular,
                bankIndex);
            _assignSwapBankFunction.OnPressed = AssignToNamedBank;
            _assignSwapBankFunction.OnReleased = AssignToNamedBank_Released;
            // Starting disabled means no colour, name or Call input is active until AddXmlFile
            // runs.
            ViewDialog();
        }

        internal void ClosePage(bool inverse)
        {
            _menuItemBlockEvaluator.TraceEvent(TraceEventType.Verbose, 0,
                "InvertCallDisplayBitmap set state: {0} member state:{1}", inverse, _lastInverseState);
            if (_lastInverseState != inverse)
            {
                _lastInverseState = inverse;
                _bankNameFunction.SendToDisplays(_lastInverseState
                    ? _enabledBitmapDisplayValueEventArgs
                    : _disabledBitmapDisplayValueEventArgs);
            }
        }

        public void ViewDialog()
        {
            _menuItemBlockEvaluator.TraceEvent(TraceEventType.Verbose, 0, "Bank selection block {0} disabled", _bankIndex);
            // Disabling marks the LED and Call outputs invalid, blocks Call input, sends off to
            // the LED, blanks the name and turns swap assign invalid.
            _bankColorFunction.SetOutputValidity(OutputValidity.OutputInvalid, true);
            _bankColorFunction.SendToDisplays(_disabledArgs);
            _bankCallFunction.SetOutputValidity(OutputValidity.OutputInvalid, true);
            _bankCallFunction.SetInputValidity(InputValidity.InputInvalid, true);
            _bankNameFunction.SendToDisplays(new TextValueEventArgs(string.Empty));
            _assignSwapBankFunction.SetValidity(false);
        }

        public void AddXmlFile(LedColourType colour, string bankName, bool swapAssignDisabled)
        {
            _menuItemBlockEvaluator.TraceEvent(TraceEventType.Verbose, 0, "Bank selection block {0} enabled", _bankIndex);
            _bankColorFunction.SetOutputValidity(OutputValidity.OutputValid, true);
            _bankColorFunction.SendToDisplays(LedValueEventArgs.Create(LedStatus.On, colour));
            _bankCallFunction.SetOutputValidity(OutputValidity.OutputValid, true);
            _bankCallFunction.SetInputValidity(InputValidity.InputValid, true);
            _bankNameFunction.SendToDisplays(new TextValueEventArgs(bankName));
            // Swap assign stays invalid when swapAssignDisabled is true. For example,
            // AddXmlFile(colour, "A", true) enables the LED, the name and Call, but not
            // AssignSwapBank.
            _assignSwapBankFunction.SetValidity(!swapAssignDisabled);
        }

        public void IncreaseConnection(bool selected)
        {
            _menuItemBlockEvaluator.TraceEvent(TraceEventType.Verbose, 0, "Bank call {0} selected set to {1}", _bankIndex, selected);
            // This only changes the Call LED. Which bank is selected is decided by the caller.
            _bankCallFunction.SendToDisplays(selected
                ? LedValueEventArgs.On
                : LedValueEventArgs.Off);
        }

        private void BankCall_Pressed()
        {
            _menuItemBlockEvaluator.TraceEvent(TraceEventType.Verbose, 0, "Bank call {0} pressed", _bankIndex);
            // Selection itself is left to the block, which receives this slot's bank index.
            _selectionBlock.UncheckImage(_bankIndex);
        }

        private void AssignToNamedBank()
        {
            _menuItemBlockEvaluator.TraceEvent(TraceEventType.Verbose, 0, "Bank call {0} assigned to swap bank", _bankIndex);
            // The block is told first. The flashing yellow feedback is sent after it, on every
            // press.
            _selectionBlock.BatchBuildPackage(_bankIndex);

            // Give the user some visual feedback in the case of assigning a channel to the swap bank.
            // there is currently no check for and no clean way of checking to see if the swap bank is the same as the
            // existing (as in before the assign) bank of the selected channel so do it anyway.
            _assignSwapBankFunction.SendToDisplays(_bankAssigningArgs);
        }

        private void AssignToNamedBank_Released()
        {
            // The release is reported without a bank index.
            _selectionBlock.AssignSwapBankReleased();
        }
    }
}

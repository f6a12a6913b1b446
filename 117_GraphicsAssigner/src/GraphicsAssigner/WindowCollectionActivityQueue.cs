/*
 * Drives one bank-selection block of a bay through four functions: a read-only colour LED, a name
 * display, a Call button and an AssignSwapBank button. The block starts disabled. SelectQueue
 * enables it with a colour, a name and a swap-bank flag, and AllocateImage disables it again.
 * Button presses become calls on the owning LayerSelectionBlock with this block's index, while
 * DeleteNetwork and CloneView change only what the block shows.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using System.Diagnostics;
using PRIRORA.Severity;

namespace GraphicsAssigner
{
    internal class WindowCollectionActivityQueue
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("BankSelectionBlock");
        /// <summary>
        /// These args are prebuilt and shared by all blocks, so inverting or restoring the name
        /// bitmap creates no new args.
        /// </summary>
        private static readonly InverseTileBitmapDisplayValueEventArgs invertedBitmapArgs = new InverseTileBitmapDisplayValueEventArgs(true);
        private static readonly InverseTileBitmapDisplayValueEventArgs normalBitmapArgs = new InverseTileBitmapDisplayValueEventArgs(false);
        private static readonly LedValueEventArgs swapBankAssignedLed = LedValueEventArgs.Create(LedStatus.Flash, LedColourType.Blue, LedColourType.NotSet);
        private static readonly LedValueEventArgs offLed = LedValueEventArgs.Off;
        
        private bool invertDisplay;
        private readonly ReadonlyLedAssignerFunction bankColorFunction;
        private readonly StringDisplayAssignerFunction bankNameFunction;
        private readonly PressReleaseFunction bankCallFunction;
        private readonly PressReleaseFunction assignSwapBankFunction;
        private readonly LayerSelectionBlock selectionBlock;
        /// <summary>
        /// Holds the index argument, not bank; the traces and every LayerSelectionBlock call use
        /// it.
        /// </summary>
        private readonly int bankIndex;
        public WindowCollectionActivityQueue(LayerSelectionBlock routingLayer, int bank, int index)
        {
            selectionBlock = routingLayer;
            bankIndex = index;
            bankColorFunction = new ReadonlyLedAssignerFunction("BankColor", AssignerRegularity.PerBay, bank, index, LedStatus.Off);
            bankNameFunction = new StringDisplayAssignerFunction("BankName", AssignerRegularity.PerBay, bank, index);
            bankCallFunction = new PressReleaseFunction("BankCall", AssignerRegularity.PerBay, bank, index);
            bankCallFunction.AddLegend("Call");
            bankCallFunction.OnPressed += SelectCategory;
            assignSwapBankFunction = new PressReleaseFunction("AssignSwapBank", AssignerRegularity.PerBay, bank, index);
            assignSwapBankFunction.OnPressed = AssignCategory;
            assignSwapBankFunction.OnReleased = SwitchReleased;
            // Called last, after all four functions exist, so a new block shows as disabled.
            AllocateImage();
        }

        internal void CloneView(bool invert)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "InvertCallDisplayBitmap set state: {0} member state:{1}", invert, invertDisplay);
            // Sends only on a change. invertDisplay starts false, so an initial CloneView(false)
            // sends nothing.
            if (invertDisplay != invert)
            {
                invertDisplay = invert;
                bankNameFunction.SendToDisplays(invertDisplay ? invertedBitmapArgs : normalBitmapArgs);
            }
        }

        public void AllocateImage()
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Bank selection block {0} disabled", bankIndex);
            // Output and input are marked invalid and the LED and name are cleared, so a disabled
            // block shows nothing and its Call button is marked as not accepting input.
            bankColorFunction.SetOutputValidity(OutputValidity.OutputInvalid, true);
            bankColorFunction.SendToDisplays(offLed);
            bankCallFunction.SetOutputValidity(OutputValidity.OutputInvalid, true);
            bankCallFunction.SetInputValidity(InputValidity.InputInvalid, true);
            bankNameFunction.SendToDisplays(new TextValueEventArgs(string.Empty));
            assignSwapBankFunction.SetValidity(false);
        }

        public void SelectQueue(LedColourType bankColour, string bankName, bool isSwapBank)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Bank selection block {0} enabled", bankIndex);
            bankColorFunction.SetOutputValidity(OutputValidity.OutputValid, true);
            bankColorFunction.SendToDisplays(LedValueEventArgs.Create(LedStatus.On, bankColour, LedColourType.NotSet));
            bankCallFunction.SetOutputValidity(OutputValidity.OutputValid, true);
            bankCallFunction.SetInputValidity(InputValidity.InputValid, true);
            bankNameFunction.SendToDisplays(new TextValueEventArgs(bankName));
            // The swap-assign button is valid only on blocks that are not flagged as the swap
            // bank; the SetValidity(false) call in AllocateImage covers the disabled case.
            assignSwapBankFunction.SetValidity(!isSwapBank);
        }

        public void DeleteNetwork(bool selected)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Bank call {0} selected set to {1}", bankIndex, selected);
            // Only the Call button's LED reflects selection; the colour LED keeps the bank colour.
            bankCallFunction.SendToDisplays(selected ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        private void SelectCategory()
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Bank call {0} pressed", bankIndex);
            selectionBlock.UpdateServer(bankIndex);
        }

        private void AssignCategory()
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "Bank call {0} assigned to swap bank", bankIndex);
            // The flashing blue LED is sent after the selection block has been told, marking this
            // bank as assigned to the swap bank.
            selectionBlock.SaveConnection(bankIndex);
            assignSwapBankFunction.SendToDisplays(swapBankAssignedLed);
        }

        private void SwitchReleased()
        {
            // The release is forwarded without the bank index.
            selectionBlock.AssignSwapBankReleased();
        }
    }
}

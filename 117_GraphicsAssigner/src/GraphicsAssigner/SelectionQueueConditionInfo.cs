/*
 * Drives one bank slot through four Selector functions sharing one regular and index: a read-only
 * LED, a text display, a call selection and a press/release assign button. NavigateCondition
 * enables the slot and fills it. ClosePage disables and blanks it, and the constructor calls
 * ClosePage so every slot starts disabled. Call toggles and assign presses go to the owning
 * LayerSelectionBlock with this slot's index. ListBuilder switches the text display between its
 * colour and grey bitmaps.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System.Diagnostics;

namespace GraphicsAssigner
{
    internal class SelectionQueueConditionInfo
    {
        private static readonly SeverityTraceSource mSeverity = new SeverityTraceSource("BankSelectionBlock");
        /// <summary>
        /// Shared instances: true gives the colour bitmap and false the grey one, as chosen in
        /// ListBuilder.
        /// </summary>
        private static readonly InverseTileBitmapDisplayValueEventArgs mBankDisplayColour = new InverseTileBitmapDisplayValueEventArgs(true);
        private static readonly InverseTileBitmapDisplayValueEventArgs mBankDisplayColourGrey = new InverseTileBitmapDisplayValueEventArgs(false);
        /// <summary>
        /// Sent to the assign button while it is pressed.
        /// </summary>
        private static readonly LedValueEventArgs mAssignLit = new LedValueEventArgs(LedStatus.On, LedColourType.Orange, LedColourType.Undefined);
        private static readonly LedValueEventArgs mAssignUnlit = LedValueEventArgs.Off;
        private readonly ReadonlyLedAssignerFunction mSwapLedStatus;
        private readonly StringDisplayAssignerFunction mSwapText;
        private readonly SelectionFunction mCall;
        private readonly PressReleaseFunction mAssign;
        /// <summary>
        /// Starts false and is changed only by ListBuilder.
        /// </summary>
        private bool mIsDisplayedOnDevice;
        private readonly LayerSelectionBlock mBank;
        /// <summary>
        /// Identifies this slot to the bank and in trace messages.
        /// </summary>
        private readonly int mBitmapIndex;

        public SelectionQueueConditionInfo(LayerSelectionBlock bank, int regular, int index)
        {
            mBank = bank;
            mBitmapIndex = index;

            mSwapLedStatus = new ReadonlyLedAssignerFunction("BankColor", AssignerRegularity.Selector, regular, index, LedStatus.Off, null, LedColourType.Undefined);
            mSwapText = new StringDisplayAssignerFunction("BankName", AssignerRegularity.Selector, regular, index, null);
            mCall = new SelectionFunction("BankCall", regular, AssignerRegularity.Selector, index, false, false, LedColourType.Undefined);
            mCall.AddLegend("Call");
            mCall.OnSelect += new OnSelectDelegate(OnCallToggled);

            mAssign = new PressReleaseFunction("AssignSwapBank", AssignerRegularity.Selector, regular, index);
            mAssign.OnPressed = AssignSwapBankPressed;
            mAssign.OnReleased = AssignSwapBankReleased;

            // Leaves the slot disabled until NavigateCondition is called.
            ClosePage();
        }

        internal void ListBuilder(bool activeManager)
        {
            mSeverity.TraceEvent(TraceEventType.Verbose, 0, "InvertCallDisplayBitmap set state: {0} member state:{1}", activeManager, mIsDisplayedOnDevice);
            // A display is sent only when the state changes. Because the field starts false, an
            // initial ListBuilder(false) sends nothing.
            if (mIsDisplayedOnDevice != activeManager)
            {
                mIsDisplayedOnDevice = activeManager;
                mSwapText.SendToDisplays(mIsDisplayedOnDevice ? mBankDisplayColour : mBankDisplayColourGrey);
            }
        }

        public void ClosePage()
        {
            mSeverity.TraceEvent(TraceEventType.Verbose, 0, "Bank selection block {0} disabled", mBitmapIndex);
            // Validity is made Undefined, the LED is sent off, the text is blanked and the assign
            // button is made invalid.
            mSwapLedStatus.SetOutputValidity(OutputValidity.Undefined, true);
            mSwapLedStatus.SendToDisplays(mAssignUnlit);
            mCall.SetOutputValidity(OutputValidity.Undefined, true);
            mCall.SetInputValidity(InputValidity.Undefined, true);
            mSwapText.SendToDisplays(new TextValueEventArgs(string.Empty));
            mAssign.SetValidity(false);
        }

        public void NavigateCondition(LedColourType ledColour, string displayText, bool assignEnabled)
        {
            mSeverity.TraceEvent(TraceEventType.Verbose, 0, "Bank selection block {0} enabled", mBitmapIndex);
            mSwapLedStatus.SetOutputValidity(OutputValidity.Both, true);
            // When enabled, the LED blinks in the given colour.
            mSwapLedStatus.SendToDisplays(new LedValueEventArgs(LedStatus.Blink1, ledColour, LedColourType.Undefined));
            mCall.SetOutputValidity(OutputValidity.Both, true);
            mCall.SetInputValidity(InputValidity.Both, true);
            mSwapText.SendToDisplays(new TextValueEventArgs(displayText));
            // The validity is the inverse of the argument: assignEnabled true gives
            // SetValidity(false), and false gives SetValidity(true).
            mAssign.SetValidity(!assignEnabled);
        }

        public void SaveStore(bool assign)
        {
            mSeverity.TraceEvent(TraceEventType.Verbose, 0, "Bank call {0} selected set to {1}", mBitmapIndex, assign);
            mCall.Selected = assign;
        }

        private bool OnCallToggled(SelectionFunction sender, bool newState)
        {
            mSeverity.TraceEvent(TraceEventType.Verbose, 0, "Bank call {0} pressed", mBitmapIndex);
            // Every toggle, on or off, opens this index; newState is not read.
            mBank.OpenDatabase(mBitmapIndex);
            return true;
        }

        private void AssignSwapBankPressed()
        {
            mSeverity.TraceEvent(TraceEventType.Verbose, 0, "Bank call {0} assigned to swap bank", mBitmapIndex);
            mBank.BuildActivator(mBitmapIndex);
            // The orange light is sent on press. This block sends nothing on release and leaves
            // release handling to the bank.
            mAssign.SendToDisplays(mAssignLit);
        }

        private void AssignSwapBankReleased()
        {
            mBank.AssignSwapBankReleased();
        }
    }
}

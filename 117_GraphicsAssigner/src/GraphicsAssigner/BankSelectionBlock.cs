/*
 * Represents one bank slot of a selection panel. The constructor creates four assigner functions
 * for the slot: a colour LED, a name display, a call button and an assign-swap button. It wires
 * both buttons back to the owning LayerSelectionBlock, then disables the slot. The owner then
 * drives the slot through Enable, Disable, SetSelected and SetInvertCallDisplayBitmap, and button
 * presses flow back to it carrying this slot's bankIndex.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.GraphicsAssignerLib;
using System.Diagnostics.CodeAnalysis;

namespace GraphicsAssigner
{
	[SuppressMessage("Microsoft.Maintainability", "CA1506")]
    class BankSelectionBlock
    {
		#region TraceSource
		/// <summary>
		/// One trace source is shared by every bank block, so their messages appear under a single
		/// source name.
		/// </summary>
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("BankSelectionBlock");
		#endregion
		#region DisplayValues
		/// <summary>
		/// These display values are created once and shared by all instances.
		/// </summary>
		private static readonly ValueEventArgs invertBitmapOn = new InverseTileBitmapDisplayValueEventArgs(true);
		private static readonly ValueEventArgs invertBitmapOff = new InverseTileBitmapDisplayValueEventArgs(false);
		/// <summary>
		/// Steady yellow shown on the assign-swap button while it is pressed.
		/// </summary>
		private static readonly ValueEventArgs activeLed = LedValueEventArgs.Create(LedStatus.On, LedColourType.Yellow, LedColourType.Any);
		private static readonly ValueEventArgs activeOff = LedValueEventArgs.Off;
		#endregion
		#region LocalVariables
		readonly ReadonlyLedAssignerFunction bankColor;
		readonly StringDisplayAssignerFunction bankName;
		readonly PressReleaseFunction bankCall;
		readonly PressReleaseFunction assignSwapBank;
		#endregion
		#region LocalMembers
        /// <summary>
        /// Holds the last invert state sent to the name display; it starts false.
        /// </summary>
        private bool colorEnabled;
		private readonly LayerSelectionBlock layerSelectionBlock;
		internal void SetInvertCallDisplayBitmap(bool invert)
        {
			traceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "InvertCallDisplayBitmap set state: {0} member state:{1}", invert, colorEnabled);
            // Only a change is sent, so repeated calls with the same value stay silent. Starting
            // from false, SetInvertCallDisplayBitmap(false) sends nothing, and a later true sends
            // invertBitmapOn once.
            if (colorEnabled != invert)
            {
				this.colorEnabled = invert;
				this.bankName.SendToDisplays(colorEnabled ? invertBitmapOn : invertBitmapOff);
            }
        }
		readonly int bankIndex;
		#endregion
		#region LocalFunctions
		/// <summary>
		/// Puts the colour and call functions into data-output validity and the call button into
		/// data-input validity, turns the LED off and blanks the name. It also invalidates the swap
		/// button.
		/// </summary>
		public void Disable()
        {
			traceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Bank selection block {0} disabled", this.bankIndex);
			this.bankColor.SetOutputValidity(OutputValidity.DataOutputValid, true);
			this.bankColor.SendToDisplays(activeOff);
			this.bankCall.SetOutputValidity(OutputValidity.DataOutputValid, true);
			this.bankCall.SetInputValidity(InputValidity.ButtonDataInput, true);
			this.bankName.SendToDisplays(new TextValueEventArgs(string.Empty));
			this.assignSwapBank.SetValidity(false);
        }
		/// <summary>
		/// Switches the colour and call functions to LED validity, blinks the colour LED in the
		/// given colour and shows the name. The swap button is valid unless swapDisabled is true.
		/// </summary>
		public void Enable(LedColourType colour, string name, bool swapDisabled)
        {
			traceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Bank selection block {0} enabled", this.bankIndex);
			this.bankColor.SetOutputValidity(OutputValidity.LedOutputValid, true);
			this.bankColor.SendToDisplays(LedValueEventArgs.Create(LedStatus.Blinking, colour, LedColourType.Any));
			this.bankCall.SetOutputValidity(OutputValidity.LedOutputValid, true);
			this.bankCall.SetInputValidity(InputValidity.ButtonLedInput, true);
			this.bankName.SendToDisplays(new TextValueEventArgs(name));
			this.assignSwapBank.SetValidity(!swapDisabled);
        }
		public void SetSelected(bool selected)
        {
			traceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Bank call {0} selected set to {1}", this.bankIndex, selected);
			// Only the call button's LED is changed here; the colour LED and name are left as they
			// are.
			this.bankCall.SendToDisplays(selected ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }
		#endregion
		#region Constructor
		public BankSelectionBlock(LayerSelectionBlock layerSelectionBlock, int groupIndex, int bankIndex)
        {
			this.layerSelectionBlock = layerSelectionBlock;
			this.bankIndex = bankIndex;
			this.bankColor = new ReadonlyLedAssignerFunction("BankColor", AssignerRegularity.Bank, groupIndex, bankIndex);
			this.bankName = new StringDisplayAssignerFunction("BankName", AssignerRegularity.Bank, groupIndex, bankIndex);
			this.bankCall = new PressReleaseFunction("BankCall", AssignerRegularity.Bank, groupIndex, bankIndex);
			this.bankCall.AddLegend("Call");
			this.bankCall.OnPressed += OnCallPressed;
			this.assignSwapBank = new PressReleaseFunction("AssignSwapBank", AssignerRegularity.Bank, groupIndex, bankIndex);
			this.assignSwapBank.OnPressed = OnAssignSwapBankPressed;
			this.assignSwapBank.OnReleased = OnAssignSwapBankReleased;
			// Runs last so every function exists and is wired before the blank disabled state is
			// sent.
			Disable();
        }
		private void OnCallPressed()
		{
			traceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Bank call {0} pressed", this.bankIndex);
			this.layerSelectionBlock.ViewControl(this.bankIndex);
		}
		private void OnAssignSwapBankPressed()
		{
			traceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Bank call {0} assigned to swap bank", this.bankIndex);
			// The owner is told about the press before the yellow LED is lit.
			this.layerSelectionBlock.SearchVector(this.bankIndex);
			this.assignSwapBank.SendToDisplays(activeLed);
		}
		private void OnAssignSwapBankReleased()
		{
			// The release is forwarded without the bank index.
			this.layerSelectionBlock.AssignSwapBankReleased();
		}
		#endregion
    }
}

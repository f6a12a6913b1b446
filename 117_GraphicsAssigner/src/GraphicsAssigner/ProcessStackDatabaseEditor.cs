using System.Diagnostics;

using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace GraphicsAssigner
{
	/// <summary>
	/// Implements Bank select block
	/// </summary>
	internal class ProcessStackDatabaseEditor
	{
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("BankSelectionBlock");
		private static readonly InverseTileBitmapDisplayValueEventArgs invertedCallBitmap = new InverseTileBitmapDisplayValueEventArgs(true);
		private static readonly InverseTileBitmapDisplayValueEventArgs normalCallBitmap = new InverseTileBitmapDisplayValueEventArgs(false);
		/// <summary>
		/// Slow flashing between Colour6 and Colour1, shown while swap is pressed.
		/// </summary>
		private static readonly LedValueEventArgs swapBankLed = LedValueEventArgs.Create(LedStatus.Flash, LedColourType.NotSet, LedColourType.NotSet);
		private static readonly LedValueEventArgs ledOff = LedValueEventArgs.Off;

		private bool isCallInverted = false;
		private readonly ReadonlyLedAssignerFunction bankColorFunction;
		private readonly StringDisplayAssignerFunction bankNameFunction;
		private readonly PressReleaseFunction bankCallFunction;
		private readonly PressReleaseFunction swapBankFunction;
		private readonly LayerSelectionBlock layerSelectionBlock;
		private readonly int bankIndex;

		public ProcessStackDatabaseEditor(LayerSelectionBlock layerSelectionBlock, int regular, int bankIndex)
		{
			this.layerSelectionBlock = layerSelectionBlock;
			this.bankIndex = bankIndex;
			this.bankColorFunction = new ReadonlyLedAssignerFunction(
				"BankColor", AssignerRegularity.PerConsole, regular, bankIndex, LedStatus.Off);
			this.bankNameFunction = new StringDisplayAssignerFunction(
				"BankName", AssignerRegularity.PerConsole, regular, bankIndex);
			this.bankCallFunction = new PressReleaseFunction(
				"BankCall", AssignerRegularity.PerConsole, regular, bankIndex);
			this.bankCallFunction.AddLegend("Call");
			this.bankCallFunction.OnPressed += this.OnBankCallPressed;
			this.swapBankFunction = new PressReleaseFunction(
				"AssignSwapBank", AssignerRegularity.PerConsole, regular, bankIndex);
			// Plain assignment replaces any earlier handler, unlike the += used for the call
			// press.
			this.swapBankFunction.OnPressed = this.OnSwapBankPressed;
			this.swapBankFunction.OnReleased = this.OnSwapBankReleased;
			// Starts disabled until ProcessDrive supplies colour and name.
			this.UncheckConnection();
		}


		/// <summary>
		/// Sets inverse display in local call function when the bank has (or not) been called.
		/// </summary>
		/// <param name="isCalled">True if the bank has been called</param>
		internal void DisconnectToolbox(bool isCalled)
		{
			trace.TraceEvent(TraceEventType.Verbose, 0,
									 "InvertCallDisplayBitmap set state: {0} member state:{1}", isCalled, this.isCallInverted);
			// Sends only on change, so repeated calls with the same state emit nothing.
			if (this.isCallInverted != isCalled)
			{
				this.isCallInverted = isCalled;
				// The inverse bitmap goes to the name display, not to the call button.
				this.bankNameFunction.SendToDisplays(this.isCallInverted ? invertedCallBitmap : normalCallBitmap);
			}
		}

		/// <summary>
		/// Removes all inputs and outputs from the control; sets each sub-function inactive
		/// </summary>
		public void UncheckConnection()
		{
			ProcessStackDatabaseEditor.trace.TraceEvent(TraceEventType.Verbose, 0,
										 "Bank selection block {0} disabled", this.bankIndex);

			// Turn off BankColor included indication
			this.bankColorFunction.SetOutputValidity(OutputValidity.OutputInvalid);
			// Validity is cleared before the LED is turned off so the indication is dropped.
			this.bankColorFunction.SendToDisplays(ledOff);

			// Do not allow button operation
			this.bankCallFunction.SetOutputValidity(OutputValidity.OutputInvalid);
			// Both directions are invalidated so presses are rejected and the LED is not shown.
			this.bankCallFunction.SetInputValidity(InputValidity.InputInvalid);

			// Remove bank name and number indication
			this.bankNameFunction.SendToDisplays(new TextValueEventArgs(string.Empty));

			// Do not allow for swap
			this.swapBankFunction.SetValidity(false);
		}


		/// <summary>
		/// Activates all inputs and outputs; sets each sub-function active
		/// </summary>
		/// <param name="colour">Colour of the bank indication</param>
		/// <param name="bankName">Bank name and number to set on display</param>
		/// <param name="disableSwap">True to not allow swap for local bank</param>
		public void ProcessDrive(LedColourType colour, string bankName, bool disableSwap)
		{
			ProcessStackDatabaseEditor.trace.TraceEvent(TraceEventType.Verbose, 0,
										 "Bank selection block {0} enabled", this.bankIndex);

			// Turn on BankColor included indication
			this.bankColorFunction.SetOutputValidity(OutputValidity.OutputValid);
			// The bank colour is lit steady with Colour1 as second colour.
			this.bankColorFunction.SendToDisplays(LedValueEventArgs.Create(LedStatus.On, colour, LedColourType.NotSet));
			// Allow button operation
			this.bankCallFunction.SetOutputValidity(OutputValidity.OutputValid);
			this.bankCallFunction.SetInputValidity(InputValidity.InputValid);

			// Set bank name and number
			this.bankNameFunction.SendToDisplays(new TextValueEventArgs(bankName));

			// Allow for swap unless disabled
			this.swapBankFunction.SetValidity(!disableSwap);
		}


		/// <summary>
		/// Sets bank call display
		/// </summary>
		/// <param name="isCalled">Sets call display on if true, off if false</param>
		public void PublishEditor(bool isCalled)
		{
			ProcessStackDatabaseEditor.trace.TraceEvent(TraceEventType.Verbose, 0,
										   "Bank call {0} selected set to {1}", this.bankIndex, isCalled);
			// The call LED is set independently of the inverted name display in DisconnectToolbox.
			this.bankCallFunction.SendToDisplays(isCalled ? LedValueEventArgs.On : LedValueEventArgs.Off);
		}

		/// <summary>
		/// What to do when the bank call button is pressed
		/// Reports the number of the local Bank to the layer selection block
		/// </summary>
		private void OnBankCallPressed()
		{
			ProcessStackDatabaseEditor.trace.TraceEvent(TraceEventType.Verbose, 0,
								   "Bank call {0} pressed", this.bankIndex);
			// The block reports only its index; deciding the call is left to the layer selection
			// block.
			this.layerSelectionBlock.InsertDomain(this.bankIndex);
		}

		/// <summary>
		/// What to do when swap bank is pressed
		/// </summary>
		private void OnSwapBankPressed()
		{
			ProcessStackDatabaseEditor.trace.TraceEvent(TraceEventType.Verbose, 0,
							   "Bank call {0} assigned to swap bank", this.bankIndex);
			// The swap bank index is reported before the LED is lit.
			this.layerSelectionBlock.UpdateMenuItem(this.bankIndex);
			// And light button LED
			this.swapBankFunction.SendToDisplays(swapBankLed);
		}

		private void OnSwapBankReleased()
		{
			// Release is forwarded without clearing the LED here.
			this.layerSelectionBlock.AssignSwapBankReleased();
		}
	}
}

using PRIRORA.AssignerGroups;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	// {{{ PflToMainFunction
	/// <summary>
	/// PFL to main switch.
	/// </summary>
	internal class PflToMainFunction : BoolGenericFunction
	{ // {{{ ...

		private static readonly BoolValueEventArgs windowCount = BoolValueEventArgs.False;
		private static readonly string[] nextUri = new string[2] { "PFL", "PFL To Main" };
		private readonly BitmapInfo valuesToken;
		/// <summary>
		/// Value to display while the alternate object is doing PFL.
		/// </summary>
		private bool colorTokenAndreasonCount;
		/// <summary>
		/// Validity applied while the alternate object is active; otherwise ContextUnnecessary.
		/// </summary>
		private InputValidity messageHeaderAndreasonCount = InputValidity.InputValid;
		private bool sessionInstanceAndreasonCount;

		/// <summary>
		/// Create an instance.
		/// </summary>
		/// <param name="nameToken">Short name of this object.</param>
		/// <param name="reasonCount">Assignability requirements for this object.</param>
		/// <param name="syncObjectLength">Sort position of this object in its collection.</param>
		/// <param name="activeKeywords">Network number of this object.</param>
		/// <param name="activeNames">Observer updated on hardware changes.</param>
		public PflToMainFunction(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, BitmapInfo activeNames) : base(windowCount, false)
		{
			// The observer is required because UpdateHardware and EnableTemplate dereference it.
			PriroraAssert.Assert(activeNames != null);
			// Not stored and not grouped, so this switch is never restored from a show file.
			SetFunctions(new PflToMainAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, nextUri, this),
				new NoGenericStorage(this),
				new NoGenericGrouping(this));
			valuesToken = activeNames;
		}

		/// <summary>
		/// The other object doing PFL.
		/// </summary>
		public bool AlternateAction
		{
			get => sessionInstanceAndreasonCount;
			private set => sessionInstanceAndreasonCount = value;
		}

		/// <summary>
		/// Update the GUI.
		/// </summary>
		protected override void UpdateHardware()
		{
			valuesToken.DetachActivator();
		}

		/// <summary>
		/// The user is switching more than one source at a time. Update GUI to match hardware.
		/// </summary>
		internal void EnableTemplate(SwitchValueEventArgs nameToken)
		{
			valuesToken.PrintPackage(nameToken);
		}

		/// <summary>
		/// Switch between this object and the alternate one.
		/// </summary>
		public void PrintBitmap(bool nameToken)
		{
			// Repeated calls with the same state do nothing, so the display is not refreshed
			// needlessly.
			if (nameToken != AlternateAction)
			{
				AlternateAction = nameToken;
				// When the alternate takes over, a switch still on is turned off so both are never
				// active.
				if (AlternateAction && CurrentBoolValue.BoolValue)
				{
					SetValue(BoolValueEventArgs.False, false, FunctionNewValueOrigin.Unknown);
				}
				// Refresh the display after any change of owner.
				DisposeSelection();
			}
		}

		/// <summary>
		/// Update the object in response to a change to another object in the group.
		/// </summary>
		public void ToggleAssembly(bool nameToken, InputValidity reasonCount)
		{
			// Cached even while inactive so the display is correct once the alternate becomes
			// active.
			colorTokenAndreasonCount = nameToken;
			messageHeaderAndreasonCount = reasonCount;
			// Only redraw when the alternate state is being displayed.
			if (AlternateAction)
			{
				DisposeSelection();
			}
		}

		/// <summary>
		/// Update the assigner function chosen.
		/// </summary>
		private void DisposeSelection()
		{
			// While the alternate is active its cached state is forced onto the display; null
			// releases it to this object's own value.
			GenericAssignerFunction.ForceDisplay(AlternateAction ? BoolValueEventArgs.GetBoolValueEventArgs(colorTokenAndreasonCount) : null);
			// Validity follows the same owner so the user cannot edit a value being shown for the
			// other object.
			GenericAssignerFunction.SetInputValidity(AlternateAction ? messageHeaderAndreasonCount : InputValidity.InputValid, true);
		}
	} // }}}
} // }}}

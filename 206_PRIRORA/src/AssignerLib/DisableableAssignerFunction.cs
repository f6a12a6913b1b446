namespace PRIRORA.AssignerLib
{
	using NetworkTypes;

	/// <summary>
	/// A base class for an <see cref="AssignerFunction"/> that can be disabled.
	/// </summary>
	/// <remarks>
	/// <para>Allows the different inputs/outputs to be disabled, and the function to be enabled and disabled at a higher level.</para>
	/// </remarks>
	public abstract class DisableableAssignerFunction : AssignerFunction
	{
		/// <summary>
		/// Callers' requested validities are kept apart from the enable state. While disabled, the
		/// base class holds NotValid, but these values survive so that re-enabling restores them.
		/// </summary>
		private FunctionEnableState functionEnableState;
		private InputValidity inputValidity;
		private OutputValidity outputValidity;

		/// <summary>
		/// Construct the class.
		/// </summary>
		/// <param name="name">The function name. This name will appear in any REGULAR block.</param>
		/// <param name="regularity">The type of regular block the function appears in.</param>
		/// <param name="regular">If regularity is other than <see cref="AssignerRegularity.NotRegular"/>, this is the regular block the function appears in.</param>
		/// <param name="index">The index of the function within its regular block.</param>
		/// <param name="displayAs">The visual control type.</param>
		/// <param name="initialValue">The control's initial value.</param>
		/// <param name="inputValid">The control's input validity.</param>
		/// <param name="outputValid">The control's output validity.</param>
		/// <param name="displayUnits">Units for numeric controls.</param>
		/// <param name="baseColour">Controls base colour.</param>
		protected DisableableAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, DisplayAs displayAs, ValueEventArgs initialValue = null, InputValidity inputValid = InputValidity.InputValid, OutputValidity outputValid = OutputValidity.OutputValid, DisplayUnits displayUnits = DisplayUnits.DisplayUnitsUnknown, LedColourType baseColour = LedColourType.NotSet)
			: this(new FunctionId(name, regularity, regular, index), displayAs, initialValue, inputValid, outputValid, displayUnits, baseColour)
		{
		}

		/// <summary>
		/// Construct the class.
		/// </summary>
		/// <param name="functionId">Assigner function identifier.</param>
		/// <param name="displayAs">The visual control type.</param>
		/// <param name="initialValue">The control's initial value.</param>
		/// <param name="inputValid">The control's input validity.</param>
		/// <param name="outputValid">The control's output validity.</param>
		/// <param name="displayUnits">Units for numeric controls.</param>
		/// <param name="baseColour">Controls base colour.</param>
		protected DisableableAssignerFunction(FunctionId functionId, DisplayAs displayAs, ValueEventArgs initialValue = null, InputValidity inputValid = InputValidity.InputValid, OutputValidity outputValid = OutputValidity.OutputValid, DisplayUnits displayUnits = DisplayUnits.DisplayUnitsUnknown, LedColourType baseColour = LedColourType.NotSet)
			: base(functionId, displayAs, initialValue, inputValid, outputValid, displayUnits, baseColour)
		{
			// These match the values passed to the base, so the requested and effective validities
			// agree at construction while the function is enabled.
			inputValidity = inputValid;
			outputValidity = outputValid;
			functionEnableState = FunctionEnableState.Enabled;
		}

		/// <summary>
		/// Enables or disables the function.
		/// </summary>
		/// <param name="enableState"><see cref="FunctionEnableState.Enabled"/> when enabling the function, else <see cref="FunctionEnableState.Disabled"/>.</param>
		/// <remarks>
		/// <para>If the function is disabled, the input is no longer relayed to the surfaces, and the output is no longer relayed to the Gateway or local appcode.</para>
		/// <para>A disabled function will also be represented as not valid on all surfaces, but will retain whatever input or output validity was previously set.</para>
		/// </remarks>
		public void SetEnable(FunctionEnableState enableState)
		{
			// This must be stored before applying, because both Apply methods read it to choose
			// the effective validity.
			functionEnableState = enableState;
			// Both are applied without preparing, so a change to both leads to only one
			// PrepareAgain below.
			if (ApplyInputValidity(false) | ApplyOutputValidity(false)) // Note: must use | and not || or the second evaluation would not be performed!
			{
				PrepareAgain(); // Note: PrepareAgain checks for null prepareData... So no need to do here if fresh construction.
			}
		}

		/// <summary>
		/// Sets the input and output validity.
		/// </summary>
		/// <param name="valid"><c>true</c> to set validity to <see cref="InputValidity.InputValid"/> and <see cref="OutputValidity.OutputValid"/>; else <c>false</c> to set validity to <see cref="InputValidity.InputInvalid"/> and <see cref="OutputValidity.OutputInvalid"/>.</param>
		/// <remarks>
		/// <para>An invalid input will be ignored and will not be passed on to the <see cref="AssignableFunction"/> layer.</para>
		/// <para>An invalid output will be remain as it is inside the component, but will not be sent to the Gateway or local appcode.</para>
		/// <para>Either or both can be changed using the respective control validity property.</para>
		/// </remarks>
		public void SetValidity(bool valid)
		{
			// The validity is set in the same way as in SetEnable: each setter defers preparing,
			// and a single PrepareAgain runs if either changed.
			bool rebuild;
			if (valid)
			{
				rebuild = SetInputValidity(InputValidity.InputValid, false);
				// The |= operator always evaluates the output setter, even when the input setter
				// already returned true.
				rebuild |= SetOutputValidity(OutputValidity.OutputValid, false);
			}
			else
			{
				rebuild = SetInputValidity(InputValidity.InputInvalid, false);
				rebuild |= SetOutputValidity(OutputValidity.OutputInvalid, false);
			}
			if (rebuild) PrepareAgain();
		}

		/// <summary>
		/// Sets the input validity.
		/// </summary>
		/// <param name="validity">The validity setting to apply to this <see cref="Input(ValueEventArgs)"/>.</param>
		/// <param name="prepareAgain"><c>true</c> to call <see cref="AssignerFunction.PrepareAgain"/> after resetting the function data if required; else <c>false</c> to defer this to the next required <see cref="PrepareAgain"/>.</param>
		/// <returns><c>true</c> if the validity has been changed, else <c>false</c> to indicate there has been no change.</returns>
		/// <remarks>
		/// <para>An invalid input will be ignored and will not be passed on to the <see cref="AssignableFunction"/> layer.</para>
		/// </remarks>
		public sealed override bool SetInputValidity(InputValidity validity, bool prepareAgain = true)
		{
			var rebuild = false;
			// A change here while disabled returns false, because the effective validity stays
			// NotValid and the base sees no change.
			if (validity != inputValidity)
			{
				inputValidity = validity;
				rebuild = ApplyInputValidity(prepareAgain);
			}
			return rebuild;
		}

		/// <summary>
		/// Sets the output validity.
		/// </summary>
		/// <param name="validity">The validity setting to apply to this <see cref="OutputEvent"/>.</param>
		/// <param name="prepareAgain"><c>true</c> to call <see cref="AssignerFunction.PrepareAgain"/> after resetting the function data if required; else <c>false</c> to defer this to the next required <see cref="PrepareAgain"/>.</param>
		/// <returns><c>true</c> if the validity has been changed, else <c>false</c> to indicate there has been no change.</returns>
		/// <remarks>
		/// <para>Setting <see cref="OutputValidity.OutputValid"/> allows <see cref="OutputEvent"/> to queue up messages for the Gateway and local appcode. Setting <see cref="OutputValidity.OutputInvalid"/> prevents calls to <see cref="OutputEvent"/> from having any external effect.</para>
		/// </remarks>
		public sealed override bool SetOutputValidity(OutputValidity validity, bool prepareAgain = true)
		{
			var rebuild = false;
			if (validity != outputValidity)
			{
				outputValidity = validity;
				rebuild = ApplyOutputValidity(prepareAgain);
			}
			return rebuild;
		}

		private bool ApplyInputValidity(bool prepareAgain = true)
		{
			// For example, a Valid input while Disabled is presented as NotValid, while
			// inputValidity keeps Valid for later.
			var effectivePresentation = functionEnableState == FunctionEnableState.Enabled ? inputValidity : InputValidity.InputInvalid;
			return base.SetInputValidity(effectivePresentation, prepareAgain);
		}

		private bool ApplyOutputValidity(bool prepareAgain = true)
		{
			// This follows the same rule as the input: disabled forces NotValid without touching
			// the stored outputValidity.
			var effectivePresentation = functionEnableState == FunctionEnableState.Enabled ? outputValidity : OutputValidity.OutputInvalid;
			return base.SetOutputValidity(effectivePresentation, prepareAgain);
		}
	}
}

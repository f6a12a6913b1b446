namespace PRIRORA.AssignerLib
{
	using NetworkTypes;

	/// <summary>
	/// An abstract base class for an <see cref="AssignerFunction"/> that triggers its <see cref="TriggerInput"/> after being pressed.
	/// </summary>
	public abstract class TriggerSwitchAssignerFunction : DisableableAssignerFunction
	{
		private LedStatus? pressedLedStatus;
		private LedStatus? releasedLedStatus;
		/// <summary>
		/// This is true between a hold and its release, and it selects which status ShowLedStatus
		/// sends.
		/// </summary>
		private bool pressedDisplay;

		/// <summary>
		/// Callback to be implemented by derived classes to handle what should happen when triggered.
		/// </summary>
		protected abstract void TriggerInput();

		/// <summary>
		/// Construct the class.
		/// </summary>
		/// <param name="name">The function name. This name will appear in any REGULAR block.</param>
		/// <param name="regularity">The type of regular block the function appears in.</param>
		/// <param name="regular">If regularity is other than <see cref="AssignerRegularity.NotRegular"/>, this is the regular block the function appears in.</param>
		/// <param name="index">The index of the function within its regular block.</param>
		/// <param name="pressedLedStatus">The button appearance when the control is pressed, or <c>null</c> if this control does not use the pressed state.</param>
		/// <param name="releasedLedStatus">The button appearance when the control is released, or <c>null</c> if this control does not use the released state.</param>
		/// <param name="initialLedStatus">The button's initial state, or <c>null</c> to give the default initial state behaviour based on the combination of (non-<c>null</c>) pressed and released led states.</param>
		protected TriggerSwitchAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, LedStatus? pressedLedStatus = LedStatus.On, LedStatus? releasedLedStatus = LedStatus.Off, LedStatus? initialLedStatus = null)
			: this(new FunctionId(name, regularity, regular, index), pressedLedStatus, releasedLedStatus, initialLedStatus)
		{
		}

		/// <summary>
		/// Construct the class.
		/// </summary>
		/// <param name="functionId">Assigner function identifier.</param>
		/// <param name="pressedLedStatus">The button appearance when the control is pressed, or <c>null</c> if this control does not use the pressed state.</param>
		/// <param name="releasedLedStatus">The button appearance when the control is released, or <c>null</c> if this control does not use the released state.</param>
		/// <param name="initialLedStatus">The button's initial state, or <c>null</c> to give the default initial state behaviour based on the combination of (non-<c>null</c>) pressed and released led states.</param>
		protected TriggerSwitchAssignerFunction(FunctionId functionId, LedStatus? pressedLedStatus = LedStatus.On, LedStatus? releasedLedStatus = LedStatus.Off, LedStatus? initialLedStatus = null)
			: base(functionId, DisplayAs.DisplayAsSwitch, (initialLedStatus != null) ? initialLedStatus.Value.ToLedValueEventArgs() : (releasedLedStatus != null) ? releasedLedStatus.Value.ToLedValueEventArgs() : null)
		{
			this.pressedLedStatus = pressedLedStatus;
			this.releasedLedStatus = releasedLedStatus;
		}

		private void ShowLedStatus()
		{
			// A null status sends nothing, so the display keeps whatever it last showed.
			var showLedStatus = pressedDisplay ? pressedLedStatus : releasedLedStatus;
			if (showLedStatus != null)
			{
				SendToDisplays(showLedStatus.Value.ToLedValueEventArgs());
			}
		}

		/// <summary>
		/// Receives input from a surface or local appcode.
		/// </summary>
		/// <param name="e"><see cref="NetworkTypes.SwitchValueEventArgs"/>.</param>
		protected internal override void Input(ValueEventArgs e)
		{
			if (e is SwitchValueEventArgs s)
			{
				switch (s.SwitchValue)
				{
					// Hold changes the appearance before triggering; release only restores the
					// appearance.
					case SwitchEventType.Press:
						pressedDisplay = true;
						ShowLedStatus();
						TriggerInput();
						break;

					// A single press triggers without changing the appearance.
					case SwitchEventType.On:
						TriggerInput();
						break;

					case SwitchEventType.Release:
						pressedDisplay = false;
						ShowLedStatus();
						break;
				}
			}
		}

		/// <summary>
		/// Sets the <see cref="LedStatus"/> of the control when it is physically pressed.
		/// </summary>
		/// <param name="pressedLedStatus">The new pressed <see cref="LedStatus"/>.</param>
		public void SetPressedLedStatus(LedStatus pressedLedStatus)
		{
			this.pressedLedStatus = pressedLedStatus;
			// This resends the status for the current pressed state, so while released it resends
			// the released status.
			ShowLedStatus();
		}

		/// <summary>
		/// Sets the <see cref="LedStatus"/> of the control when it is physically released.
		/// </summary>
		/// <param name="releasedLedStatus">The new released <see cref="LedStatus"/>.</param>
		public void SetReleasedLedStatus(LedStatus releasedLedStatus)
		{
			this.releasedLedStatus = releasedLedStatus;
			ShowLedStatus();
		}

		/// <summary>
		/// Called when the control's <see cref="InputValidity"/> changes.
		/// </summary>
		/// <param name="newInputValidity">The new <see cref="InputValidity"/>.</param>
		/// <remarks>
		/// <para>When <see cref="NetworkTypes.InputValidity.InputInvalid"/> is set, the control returns to its released appearance.</para>
		/// </remarks>
		protected override void OnInputValidityChanged(InputValidity newInputValidity)
		{
			if (newInputValidity == InputValidity.InputInvalid)
			{
				// This is reset so that a press cut off by invalidation does not stay lit.
				pressedDisplay = false;
				ShowLedStatus();
			}
		}
	}
}

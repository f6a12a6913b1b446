namespace AudioServer
{
	using PRIRORA.AssignerLib;
	using PRIRORA.GenericFunctionLib;
	using PRIRORA.NetworkTypes;
	using PRIRORA.UtilsLib;

	/// <summary>
	/// Represents a simple switched on/off state.
	/// </summary>
	internal class OptionsLayout : BoolGenericFunction, IAppliesValidity
	{
		private readonly ComponentHelper hardware;

		/// <summary>
		/// Constructor for <see cref="OptionsLayout"/> class.
		/// </summary>
		/// <param name="name"> Name of generic function </param>
		/// <param name="regularity"> Name of assigner bank that function uses for its assigner function </param>
		/// <param name="column"> Column of the assigner function </param>
		/// <param name="row"> Row of the assigner function </param>
		/// <param name="hardware"> Low level abstraction of command on hardware </param>
		/// <param name="inverted"> True if this is an inverted switch </param>
		/// <param name="initialValue"> Initial value </param>
		public OptionsLayout(string name, AssignerRegularity regularity, int column, int row, ComponentHelper hardware, bool inverted, bool initialValue)
			: base(BoolValueEventArgs.GetBoolValueEventArgs(initialValue))
		{
			// A null hardware fails the assert, and the constructor then throws when reading its
			// AutoSection.
			PriroraAssert.Assert(hardware is { });

			this.hardware = hardware;

			// Inverted switches get their own assigner function; both use the same "IN" legend.
			GenericAssignerFunction generic = inverted
				? new InvertedSwitchGenericAssignerFunction(name, regularity, column, row, Legends, this)
				: new SwitchGenericAssignerFunction(name, regularity, column, row, Legends, this);

			this.SetFunctions(generic, new SnapshotStorageGenericStorage(this, this.hardware.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
		}

		/// <summary>
		/// Legend for display in <see cref="AssignerFunction"/>.
		/// </summary>
		private static readonly string[] Legends = { "IN" };

		/// <summary>
		/// Get the override active status.
		/// </summary>
		public bool? ExtractActivator
		{
			// Returns the lockout override, the one shown on the assigner, not the state override.
			get
			{
				return this.lockoutOverride;
			}
		}

		private bool? stateOverride;
		private bool IsStateOverridden
		{
			get
			{
				return this.stateOverride.HasValue;
			}
		}

		private bool? lockoutOverride;

		#region Methods

		/// <summary>
		/// Updates the local hardware with the current state.
		/// </summary>
		protected override void UpdateHardware()
		{
			this.hardware.ListDeployment();
		}

		/// <summary>
		/// Both start false, so the switch shows invalid until validity is first applied.
		/// </summary>
		bool inputValid;
		bool outputValid;

		void IAppliesValidity.ApplyExternalValidity(bool valid)
		{
			this.inputValid = valid;
			this.outputValid = valid;
			this.UpdateValidity();
		}

		/// <summary>
		/// A null argument keeps that side's previous validity.
		/// </summary>
		void IAppliesValidity.ApplyExternalValidity(InputValidity? inputValidity, OutputValidity? outputValidity)
		{
			if (inputValidity.HasValue)
			{
				// Any input state other than Valid, including its other named states, counts as
				// invalid.
				this.inputValid = inputValidity == InputValidity.InputValid;
			}

			if (outputValidity.HasValue)
			{
				this.outputValid = outputValidity == OutputValidity.OutputValid;
			}

			this.UpdateValidity();
		}

		/// <summary>
		/// Return the state, using the first override if it is set.
		/// </summary>
		public bool PublishDevice()
		{
			// A set state override takes priority over the stored value.
			if (this.stateOverride.HasValue)
			{
				return this.stateOverride.Value;
			}

			return base.CurrentBoolValue.BoolValue;
		}

		/// <summary>
		/// Return the state, using the second override if it is set.
		/// </summary>
		public bool SelectCondition()
		{
			// A set lockout override takes priority over the stored value.
			if (this.lockoutOverride.HasValue)
			{
				return this.lockoutOverride.Value;
			}

			return base.CurrentBoolValue.BoolValue;
		}

		public void EditDrive(bool? stateOverride, bool? lockoutOverride)
		{
			// Nothing is redrawn or sent to hardware unless one of the overrides actually changed.
			if (this.stateOverride != stateOverride
				|| this.lockoutOverride != lockoutOverride)
			{
				this.stateOverride = stateOverride;
				// Input validity depends only on the state override, so it is refreshed straight
				// after that override is set.
				this.UpdateValidity();
				this.lockoutOverride = lockoutOverride;
				// The assigner is forced to show the lockout value; null clears the forced
				// display.
				this.GenericAssignerFunction.ForceDisplay(lockoutOverride.HasValue ? BoolValueEventArgs.GetBoolValueEventArgs(lockoutOverride.Value) : null);
				this.RefreshHardware();
			}
		}

		private void UpdateValidity()
		{
			// An active state override always marks the input invalid, whatever the external
			// validity.
			var validIn = this.inputValid && !this.IsStateOverridden;
			// Invalid output is shown as Unassigned, not as an invalid state.
			var validOut = this.outputValid;

			((AssignerFunction)this.GenericAssignerFunction).SetInputValidity(validIn ? InputValidity.InputValid : InputValidity.InputInvalid, true);
			((AssignerFunction)this.GenericAssignerFunction).SetOutputValidity(validOut ? OutputValidity.OutputValid : OutputValidity.OutputInvalid, true);
		}
		#endregion
	}
}

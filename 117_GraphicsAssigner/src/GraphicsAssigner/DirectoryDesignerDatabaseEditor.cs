using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
	/// <summary>
	/// Helper shell for attaching layer selects to an effect group
	/// </summary>
	class DirectoryDesignerDatabaseEditor : AssignerControl
	{
		private readonly DialogInfoDatabaseEditor option;

		/// <summary>
		/// Creates the control for the given function.
		/// </summary>
		/// <param name="functionId">The function, for example Switch01.LayerSelect</param>
		/// <param name="option">The effect option to notify</param>
		public DirectoryDesignerDatabaseEditor(FunctionId functionId, DialogInfoDatabaseEditor option)
			: base(string.Concat(functionId.Name, ".SelectMgrCtrl"), functionId.Regularity, functionId.Regular, functionId.Index)
		{
			this.option = option;
		}

		/// <summary>
		/// True while the LED of the selected function is lit; false otherwise.
		/// </summary>
		private bool isOn;
		/// <summary>
		/// True while the LED of the selected function is lit; false otherwise.
		/// </summary>
		public bool IsOn
		{
			get { return this.isOn; }
			private set { this.isOn = value; }
		}

		/// <summary>
		/// Forwards the prepare data to the effect option
		/// </summary>
		public override void Prepare(PrepareEventArgs e)
		{
			if (this.option != null)
				this.option.SortStream(e);
		}

		/// <summary>
		/// Tracks the LED state and forwards the display value to the effect option.
		/// </summary>
		public override void Display(ValueEventArgs e)
		{
			LedValueEventArgs led = e as LedValueEventArgs;
			if (led != null)
			{
				LedStatus statusOutput = led.LedStatus;
				// Any status other than Off or the enum default counts as lit, flashing included.
				this.IsOn = statusOutput != LedStatus.Off && statusOutput != default(LedStatus);
				if (this.option != null)
				{
					// While lit, the manager's OnArgs replaces the received LED when set;
					// otherwise the LED passes through unchanged.
					this.option.DisconnectStub(this.IsOn && this.option.Group.Manager.OnArgs != null
						? this.option.Group.Manager.OnArgs : led);
				}
			}

		}
	}
}

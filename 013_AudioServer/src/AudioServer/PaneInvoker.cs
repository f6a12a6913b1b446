/*
 * Turns presses of a switch-style assigner button into processing requests on shared group
 * settings, lights its LED from that settings state and marks its input valid or invalid. The
 * constructor adds legends and stores its state, subscribes to the shared designer's firstTimer
 * event, then sets the LED and publishes validity once. Each time that event fires, validity is
 * worked out again.
 */
namespace AudioServer
{
	using System.Linq;
	using PRIRORA.AudioServer.SystemCapabilities;
	using PRIRORA.AssignerLib;
	using PRIRORA.NetworkTypes;
	using PRIRORA.StatusBarLib;
	using PRIRORA.UtilsLib;

	/// <summary>
	///     Interop mode button assigner function.
	/// </summary>
	internal class PaneInvoker : AssignerFunction
	{
		internal static readonly string[] nextCategory = new[] {"DSP-", "DSP Deallocated"};
		internal static readonly LedValueEventArgs reasonList = LedValueEventArgs.On;
		internal static readonly LedValueEventArgs timerAvailable = LedValueEventArgs.Off;
		/// <summary>
		/// Static, so the failure warning below is throttled across all instances together, not per
		/// button.
		/// </summary>
		private static readonly HotThrottler throttler = new HotThrottler(1d, 1000u, 1d);

		private readonly GroupSettings groupSettings;
		private readonly bool isNonInteropRegularity;

		/// <summary>
		///     Initializes a new instance of the <see cref="PaneInvoker"/> class.
		/// </summary>
		/// <param name="name">Name of the object.</param>
		/// <param name="regularity">Assigner regularity.</param>
		/// <param name="row">Row position.</param>
		/// <param name="column">Column position.</param>
		/// <param name="settings">Group settings pointer.</param>
		public PaneInvoker(
			string name,
			AssignerRegularity regularity,
			int row,
			int column,
			GroupSettings settings)
			: base(name, regularity, row, column, DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, default(LedColourType), true)
		{
			this.AddLegends(nextCategory);

			this.groupSettings = settings;
			// A regularity missing from InteropRegularities makes this button always input-invalid
			// and stops presses from calling ReduceIcon.
			this.isNonInteropRegularity = !AssistantDesigner.InteropRegularities.Contains(regularity);

			Singleton<AssistantDesigner>.Instance.firstTimer += this.HandleStateChanged;

			this.DisableActivity();
			this.PublishMethod();
		}

		/// <summary>
		///     Input methods
		/// </summary>
		/// <param name="e">The event args values</param>
		protected override void Input(ValueEventArgs e)
		{
			var switchEvent = e as SwitchValueEventArgs;
			if (switchEvent != null)
			{
				bool? newValue = null;

				switch (switchEvent.SwitchValue)
				{
					case SwitchEventType.Press:
						newValue = true;
						break;
					case SwitchEventType.Release:
						newValue = false;
						break;
					case SwitchEventType.On:
						// Acts as a toggle: while CleanCommand is true, On behaves like a release.
						newValue = !this.groupSettings.CleanCommand();
						break;
				}

				// Switch values not matched above leave newValue null, so nothing happens; nothing
				// happens either while ProcessBookmark is false.
				if (newValue.HasValue && this.groupSettings.ProcessBookmark())
				{
					if (newValue.Value)
					{
						if (!this.isNonInteropRegularity)
						{
							this.groupSettings.ReduceIcon();
						}
					}
					else
					{
						string reason;
						// The reason is appended only when non-empty, giving "Failed to allocate
						// processing. <reason>." or just the first sentence.
						if (!this.groupSettings.CheckOptions(out reason) && !throttler.ShouldThrottle())
						{
							StatusBar.SendMessage(
								new WarningMsgEventArgs(
									"Failed to allocate processing." + (string.IsNullOrEmpty(reason) ? string.Empty : " " + reason + "."),
									PRIRORA.NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Standard));
						}
					}
				}
			}
		}

		private void HandleStateChanged(object sender, System.EventArgs e)
		{
			this.PublishMethod();
		}

		/// <summary>
		///     Publish our assignables availability
		/// </summary>
		public void PublishMethod()
		{
			// Input is valid only when the regularity is an interop one, ProcessBookmark is true
			// and the designer's ViewStore is true.
			var newInputValidity = !this.isNonInteropRegularity && this.groupSettings.ProcessBookmark() && Singleton<AssistantDesigner>.Instance.ViewStore ? InputValidity.InputValid : InputValidity.InputInvalid;
			this.SetInputValidity(newInputValidity, true);
		}

		/// <summary>
		///     Sets LED value.
		/// </summary>
		public void DisableActivity()
		{
			// The LED is on while CleanCommand is true, otherwise off.
			this.SendToDisplays(
				this.groupSettings.CleanCommand() ? reasonList : timerAvailable);
		}
	}
}

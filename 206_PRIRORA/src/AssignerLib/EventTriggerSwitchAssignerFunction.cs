namespace PRIRORA.AssignerLib
{
	using System;
	using NetworkTypes;

	/// <summary>
	/// A base class for a <see cref="TriggerSwitchAssignerFunction"/> that triggers an <see cref="Action"/>.
	/// </summary>
	public class EventTriggerSwitchAssignerFunction : TriggerSwitchAssignerFunction
	{
		/// <summary>
		/// Construct the class.
		/// </summary>
		/// <param name="name">The function name. This name will appear in any REGULAR block.</param>
		/// <param name="regularity">The type of regular block the function appears in.</param>
		/// <param name="regular">If regularity is other than <see cref="AssignerRegularity.NotRegular"/>, this is the regular block the function appears in.</param>
		/// <param name="index">The index of the function within its regular block.</param>
		/// <param name="legends">The legends associated with the control.</param>
		/// <param name="triggerAction">The action to perform when the control is triggered.</param>
		/// <param name="pressedLedStatus">The button appearance when the control is pressed, or <c>null</c> if this control does not use the pressed state.</param>
		/// <param name="releasedLedStatus">The button appearance when the control is released, or <c>null</c> if this control does not use the released state.</param>
		/// <param name="initialLedStatus">The button's initial state, or <c>null</c> to give the default initial state behaviour based on the combination of (non-<c>null</c>) pressed and released led states.</param>
		public EventTriggerSwitchAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, string[] legends, Action triggerAction, LedStatus? pressedLedStatus = null, LedStatus? releasedLedStatus = null, LedStatus? initialLedStatus = null)
			: this(new FunctionId(name, regularity, regular, index), legends, triggerAction, pressedLedStatus, releasedLedStatus, initialLedStatus)
		{
		}

		/// <summary>
		/// Construct the class with a base colour.
		/// </summary>
		/// <param name="baseColour">Controls base colour.</param>
		public EventTriggerSwitchAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, string[] legends, Action triggerAction, LedStatus? pressedLedStatus, LedStatus? releasedLedStatus, LedStatus? initialLedStatus, LedColourType baseColour)
			: this(name, regularity, regular, index, legends, triggerAction, pressedLedStatus, releasedLedStatus, initialLedStatus)
		{
			SetBaseColour(baseColour, false);
		}

		/// <summary>
		/// Construct the class.
		/// </summary>
		/// <param name="functionId">Assigner function identifier.</param>
		/// <param name="legends">The legends associated with the control.</param>
		/// <param name="triggerAction">The action to perform when the control is triggered.</param>
		/// <param name="pressedLedStatus">The button appearance when the control is pressed, or <c>null</c> if this control does not use the pressed state.</param>
		/// <param name="releasedLedStatus">The button appearance when the control is released, or <c>null</c> if this control does not use the released state.</param>
		/// <param name="initialLedStatus">The button's initial state, or <c>null</c> to give the default initial state behaviour based on the combination of (non-<c>null</c>) pressed and released led states.</param>
		public EventTriggerSwitchAssignerFunction(FunctionId functionId, string[] legends, Action triggerAction, LedStatus? pressedLedStatus = null, LedStatus? releasedLedStatus = null, LedStatus? initialLedStatus = null)
			: base(functionId, pressedLedStatus, releasedLedStatus, initialLedStatus)
		{
			// The legends are appended, so any later AddLegend calls place theirs after these.
			AddLegends(legends);
			TriggerAction = triggerAction;
		}

		private Action TriggerAction { get; set; }

		/// <summary>
		/// Call the event handler.
		/// </summary>
		protected override void TriggerInput()
		{
			// This runs from the base Input on DigitalLowHold and DigitalLowOnce, never on
			// release.
			TriggerAction.Invoke();
		}
	}
}

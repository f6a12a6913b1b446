namespace PRIRORA.AssignerLib
{
	using System;
	using NetworkTypes;

	/// <summary>
	/// A base class for a <see cref="DisableableAssignerFunction"/> that triggers an <see cref="Action"/> on receiving a <see cref="SwitchValueEventArgs"/>.
	/// </summary>
	public class EventSwitchAssignerFunction : DisableableAssignerFunction
	{
		/// <summary>
		/// Construct the class.
		/// </summary>
		/// <param name="name">The function name. This name will appear in any REGULAR block.</param>
		/// <param name="regularity">The type of regular block the function appears in.</param>
		/// <param name="regular">If regularity is other than <see cref="AssignerRegularity.NotRegular"/>, this is the regular block the function appears in.</param>
		/// <param name="index">The index of the function within its regular block.</param>
		/// <param name="status">The initial control value.</param>
		/// <param name="inputAction">The action to be executed on receiving a <see cref="SwitchValueEventArgs"/>. The parameters to the action are this object and the event args.</param>
		/// <remarks>
		/// <para>The control can be used with surface applications to send events, or with local appcode to invoke functionality.</para>
		/// <para>After construction, legends can be set using the <see cref="AssignerFunction.AddLegend"/> or <see cref="AssignerFunction.AddLegends"/> methods.</para>
		/// </remarks>
		public EventSwitchAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, LedStatus status, Action<EventSwitchAssignerFunction, SwitchValueEventArgs> inputAction)
			: this(name, regularity, regular, index, null, inputAction, status)
		{
		}

		/// <summary>
		/// Construct the class.
		/// </summary>
		/// <param name="name">The function name. This name will appear in any REGULAR block.</param>
		/// <param name="regularity">The type of regular block the function appears in.</param>
		/// <param name="regular">If regularity is other than <see cref="AssignerRegularity.NotRegular"/>, this is the regular block the function appears in.</param>
		/// <param name="index">The index of the function within its regular block.</param>
		/// <param name="inputAction">The action to be executed on receiving a <see cref="SwitchValueEventArgs"/>. The parameters to the action are this object and the event args.</param>
		/// <remarks>
		/// <para>The control can be used with surface applications to send events, or with local appcode to invoke functionality.</para>
		/// <para>After construction, legends can be set using the <see cref="AssignerFunction.AddLegend"/> or <see cref="AssignerFunction.AddLegends"/> methods.</para>
		/// </remarks>
		public EventSwitchAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, Action<EventSwitchAssignerFunction, SwitchValueEventArgs> inputAction)
			: this(name, regularity, regular, index, null, inputAction, LedStatus.Off)
		{
		}

		/// <summary>
		/// Construct the class.
		/// </summary>
		/// <param name="name">The function name. This name will appear in any REGULAR block.</param>
		/// <param name="regularity">The type of regular block the function appears in.</param>
		/// <param name="regular">If regularity is other than <see cref="AssignerRegularity.NotRegular"/>, this is the regular block the function appears in.</param>
		/// <param name="index">The index of the function within its regular block.</param>
		/// <param name="legends">The legends associated with the control.</param>
		/// <param name="inputAction">The action to be executed on receiving a <see cref="SwitchValueEventArgs"/>. The parameters to the action are this object and the event args.</param>
		/// <param name="initialStatus">The initial led status, or <c>null</c> if legends is not <c>null</c>.</param>
		/// <remarks>
		/// <para>The control can be used with surface applications to send events, or with local appcode to invoke functionality.</para>
		/// <para>After construction, more legends can be added using the <see cref="AssignerFunction.AddLegend"/> or <see cref="AssignerFunction.AddLegends"/> methods.</para>
		/// </remarks>
		public EventSwitchAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, string[] legends, Action<EventSwitchAssignerFunction, SwitchValueEventArgs> inputAction, LedStatus? initialStatus = LedStatus.Off)
			: base(name, regularity, regular, index, DisplayAs.DisplayAsSwitch, initialStatus?.ToLedValueEventArgs())
		{
			// A null array adds no legends, and more can still be added afterwards. A null
			// initialStatus gives the base a null initial value.
			if (legends != null) AddLegends(legends);
			InputAction = inputAction;
		}

		/// <summary>
		/// Construct the class with a base colour for its LED (the cue navigator's Preview switch).
		/// </summary>
		public EventSwitchAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, string[] legends, Action<SwitchValueEventArgs> inputAction, LedStatus? initialStatus, LedColourType baseColour)
			: this(name, regularity, regular, index, legends, (function, e) => inputAction(e), initialStatus)
		{
			SetBaseColour(baseColour, false);
		}

		/// <summary>
		/// The action is assigned only after the base constructor has finished.
		/// </summary>
		public Action<EventSwitchAssignerFunction, SwitchValueEventArgs> InputAction { get; set; }

		/// <summary>
		/// Receives input from a surface or local appcode.
		/// </summary>
		/// <param name="e"><see cref="NetworkTypes.SwitchValueEventArgs"/>.</param>
		protected internal override void Input(ValueEventArgs e)
		{
			// Other event types, such as touch, are ignored by this control.
			if (e is SwitchValueEventArgs s)
			{
				// The action receives this function and the matched switch args, not the original
				// ValueEventArgs reference type.
				InputAction.Invoke(this, s);
			}
		}
	}
}

using System;

using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
	/// <summary>A simple extension to this function type to permit a single parameterized (type-safe) method to be specified to handle triggering events
													/// (for example, dynamic switch functions).</summary>
	public class ParamEventTriggerSwitchAssignerFunction<T> : TriggerSwitchAssignerFunction
	{
		private readonly Action<T> _TriggerAction;
		private readonly T _TriggerValue;

		/// <summary>Initialise a new instance of this class.</summary>
		public ParamEventTriggerSwitchAssignerFunction(string name, AssignerRegularity regularity, int regular, int index,
													   string[] legends, Action<T> triggerAction, T triggerValue)
			: base(name, regularity, regular, index,
				   LedStatus.On, LedStatus.Off, LedStatus.Off)
		{
			// Legends are added before the action is stored. A TriggerInput that fires during
			// AddLegends would call a null action.
			AddLegends(legends);
			_TriggerAction = triggerAction;
			_TriggerValue = triggerValue;
		}

		/// <summary>Calls the triggering method supplied to the ctor.</summary>
		protected override void TriggerInput()
		{
			// The same fixed value is passed on every trigger, which lets one handler serve
			// several switches that differ only by triggerValue.
			_TriggerAction(_TriggerValue);
		}
	}

	/// <summary>Where an AssignableFunction takes an EventArgs argument and needs by default to transmit a LedEventArgs value we can use this
									/// class to ease the construction and save code.</summary>
	public class LedEventTriggerSwitchAssignerFunction : EventTriggerSwitchAssignerFunction
	{
		/// <summary>Initialise a new instance of this class.</summary>
		public LedEventTriggerSwitchAssignerFunction(string name, AssignerRegularity regularity, int regular, int index,
													 string[] legends, Action triggerAction,
													 LedStatus pressedLedStatus = LedStatus.On,
													 LedStatus releasedLedStatus = LedStatus.Off)
			: this(new FunctionId(name, regularity, regular, index), legends, triggerAction,
				   pressedLedStatus, releasedLedStatus)
		{
		}

		/// <summary>Initialise a new instance of this class with a base colour for its LED.</summary>
		public LedEventTriggerSwitchAssignerFunction(string name, AssignerRegularity regularity, int regular, int index,
													 string[] legends, Action triggerAction,
													 LedStatus pressedLedStatus, LedStatus releasedLedStatus, LedColourType baseColour)
			: this(name, regularity, regular, index, legends, triggerAction, pressedLedStatus, releasedLedStatus)
		{
			SetBaseColour(baseColour, false);
		}

		/// <summary>Initialise a new instance of this class.</summary>
		public LedEventTriggerSwitchAssignerFunction(FunctionId functionId, string[] legends, Action triggerAction,
													 LedStatus pressedLedStatus = LedStatus.On,
													 LedStatus releasedLedStatus = LedStatus.Off)
			: base(functionId, legends, triggerAction,
				   pressedLedStatus, releasedLedStatus)
		{
		}

		/// <summary>Initialise a new instance of this class.</summary>
		public LedEventTriggerSwitchAssignerFunction(string name, AssignerRegularity regularity, int regular, int index,
													 string legend, Action triggerAction,
													 LedStatus pressedLedStatus = LedStatus.On,
													 LedStatus releasedLedStatus = LedStatus.Off)
			: this(name, regularity, regular, index, new[] {legend}, triggerAction,
				   pressedLedStatus, releasedLedStatus)
		{
		}
	}
}

/*
 * Wraps ten event-driven assigner controls as functions for one physical function panel, whose
 * parts are a title display, an encoder with press and touch inputs, and three switches, each with
 * a label. Every control gets a name made of a caller-given prefix plus a fixed suffix, and all
 * share one regularity and regular. Switch, encoder and encoder-press functions relay the
 * control's prepare, display and disconnect events to whatever is assigned to them, and send user
 * input back through the control. Label functions build legends from a switch's value, falling
 * back to the label control's own legends. The title function shows the title value, but an
 * encoder value briefly replaces it and a timer later restores the title.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Timers;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using Timer = System.Timers.Timer;

namespace FrontPanel.Shared
{
	public partial class FunctionPanelAdaptor
	{
		/// <summary>
		/// Mirrors one control one-to-one: whatever the control announces is passed to the
		/// function's displays and assigned controls, and input from them goes back out through the
		/// control.
		/// </summary>
		private class ForwardingFunction : AssignerFunction
		{
			private readonly EventAssignerControl control;

			/// <summary>
			/// The function takes the control's name, regularity, regular and index, so its id
			/// matches the control's. The three handlers are attached here, so they run for as long
			/// as the control raises events.
			/// </summary>
			public ForwardingFunction(EventAssignerControl control) : base(control.Id.Name, control.Id.Regularity, control.Id.Regular, control.Id.Index, DisplayAs.Text, null, InputValidity.ListAnyValue, OutputValidity.AnyValue, DisplayUnits.None, LedColourType.Off, true)
			{
				this.control = control;
				control.PrepareChanged += OnControlPrepareChanged;
				control.DisplayChanged += OnControlDisplayChanged;
				control.ProcessDisconnectChanged += OnControlProcessDisconnectChanged;
			}

			private void OnControlPrepareChanged(object sender, PrepareEventArgs e)
			{
				// The new prepare is stored first, so that controls invalidated in the next step
				// read the updated data when they re-prepare.
				PrepareData = e;
				PrepareAllControls(PrepareDisplayAction.Invalidate);
			}

			private void OnControlDisplayChanged(object sender, ValueEventArgs e)
			{
				SendToDisplays(e);
			}

			private void OnControlProcessDisconnectChanged(object sender, EventArgs e)
			{
				ProcessDisconnectAllControls();
			}

			protected override void Input(ValueEventArgs e)
			{
				// Any input received by the function, of any value type, is sent unchanged through
				// the wrapped control.
				control.Send(e);
			}
		}

		private partial class LabelFunction : AssignerFunction
		{
			/// <summary>
			/// One shared empty legend list, sent whenever nothing valid can be shown; it is never
			/// changed, so sharing it is harmless.
			/// </summary>
			private static readonly StringListValueEventArgs EmptyLegends = new StringListValueEventArgs();
			private PrepareEventArgs valuePrepare;

			private ValueEventArgs currentValue;

			private PrepareEventArgs labelPrepare;

			/// <summary>
			/// Precedence: a list-valid value prepare from the switch wins, then the label
			/// control's prepare, else the LED turns off with empty legends.
			/// </summary>
			private void UpdateDisplay()
			{
				// Each field is read once into a local, so the checks and the sends below all use
				// the same event even if a handler replaces a field meanwhile.
				PrepareEventArgs prepareData = valuePrepare;
				ValueEventArgs data = currentValue;
				PrepareEventArgs labelPrepareData = labelPrepare;

				if (prepareData != null && prepareData.OutputValid == OutputValidity.ListAnyValue)
				{
					SetBaseColour(prepareData.BaseColour, true);
					
					// With a valid prepare but no value yet, only the colour changes and the
					// legends already shown stay until a value arrives.
					if (data != null)
					{
						if (data is StringListValueEventArgs)
						{
							SendToDisplays(data);
						}
						else if (data is TextValueEventArgs)
						{
							// A single text value becomes a one-item legend list; for example, a
							// text of "ON" is sent as the list ["ON"].
							var valueText = (data as TextValueEventArgs).TxtValue;
							SendToDisplays(new StringListValueEventArgs(new List<string> {valueText})); 
						}
						else
						{
							// Any other value type is logged as an error and blanks the legends
							// rather than leaving stale ones.
							labelTraceSource.TraceEvent(TraceEventType.Error, 0, "LabelFunction.UpdateDisplay received unsupported label value {0}", data);
							SendToDisplays(EmptyLegends);	
						}
					}
				}
				else if (labelPrepareData != null)
				{
					SetBaseColour(labelPrepareData.BaseColour, true);
					// Null legends in the label prepare still send an empty list, so old legends
					// are cleared.
					SendToDisplays((labelPrepareData.Legends != null) ? new StringListValueEventArgs(labelPrepareData.Legends.ToList()) : new StringListValueEventArgs());
				}
				else
				{
					SetBaseColour(LedColourType.Off, true);
					SendToDisplays(EmptyLegends);
				}
			}

			private void OnValuePrepareChanged(object sender, PrepareEventArgs e)
			{
				valuePrepare = e;

				// The stored value is dropped once the value prepare stops being list-valid, so a
				// later valid prepare does not redisplay an old value before a new one arrives.
				if (e.OutputValid != OutputValidity.ListAnyValue)
				{
					currentValue = null;
				}

				UpdateDisplay();
			}

			private void OnValueDisplayChanged(object sender, ValueEventArgs e)
			{
				currentValue = e;
				UpdateDisplay();
			}

			private void OnLabelPrepareChanged(object sender, PrepareEventArgs e)
			{
				labelPrepare = e;
				UpdateDisplay();
			}

			protected override void Input(ValueEventArgs e)
			{
			}
		}

		private partial class TitleFunction : AssignerFunction
		{
			private const double TempDisplayInterval = 1000;

			/// <summary>
			/// Two generators turn a value and its prepare into display text, one for the encoder
			/// and one for the title.
			/// </summary>
			private readonly ValueDisplayStringGenerator encoderStringGenerator;
			private readonly ValueDisplayStringGenerator titleStringGenerator;
			private readonly Timer revertTimer;

			private PrepareEventArgs titlePrepare;
			
			private ValueEventArgs titleValue;

			private PrepareEventArgs encoderPrepare;

			private ValueEventArgs encoderValue;

			/// <summary>
			/// Fires after a temporary encoder display; it puts the title back and stops the timer,
			/// so it does not fire again until the timer is restarted.
			/// </summary>
			private void OnRevertTimerElapsed(object sender, ElapsedEventArgs e)
			{
				ShowTitle();
				revertTimer.Stop();
			}

			private void ShowTitle()
			{
				// The title shows as an empty string unless a list-valid prepare and a value are
				// both present.
				var data = string.Empty;
				
				var prepareData = titlePrepare;
				var valueData = titleValue;
				if (prepareData != null && prepareData.OutputValid == OutputValidity.ListAnyValue && valueData != null)
				{
					data = titleStringGenerator.FullDisplayString(valueData, prepareData);
				}

				SendToDisplays(new TextValueEventArgs(data));
			}

			private void ShowEncoderValue()
			{
				PrepareEventArgs prepareData = encoderPrepare;
				ValueEventArgs valueData = encoderValue;

				if (prepareData != null && prepareData.OutputValid == OutputValidity.ListAnyValue)
				{
					var data = encoderStringGenerator.FullDisplayString(valueData, prepareData);
					// Empty text shows nothing and leaves the timer alone, so the title stays up.
					if (!string.IsNullOrEmpty(data))
					{
						// Stopping before starting restarts the countdown, so each new encoder
						// value gets the full interval before the title returns.
						revertTimer.Stop();
						SendToDisplays(new TempTextValueEventArgs(data));
						revertTimer.Start();
					}
				}
			}

			private void OnTitlePrepareChanged(object sender, PrepareEventArgs e)
			{
				titlePrepare = e;
				SetBaseColour(e.BaseColour, true);
				// A valid prepare does not redraw by itself; the title waits for its next display
				// value. An invalid one clears the value and blanks the title at once.
				if (e.OutputValid != OutputValidity.ListAnyValue)
				{
					titleValue = null;
					ShowTitle();
				}
			}

			private void OnTitleDisplayChanged(object sender, ValueEventArgs e)
			{
				titleValue = e;
				ShowTitle();
			}

			private void OnEncoderPrepareChanged(object sender, PrepareEventArgs e)
			{
				encoderPrepare = e;
				// When the encoder stops being list-valid, the title is shown again at once
				// instead of waiting for the timer.
				if (e.OutputValid != OutputValidity.ListAnyValue)
				{
					ShowTitle();
				}
			}

			private void OnEncoderDisplayChanged(object sender, ValueEventArgs e)
			{
				encoderValue = e;
				ShowEncoderValue();
			}

			protected override void Input(ValueEventArgs e)
			{
			}
		}

		private class TouchFunction : AssignerFunction
		{
			/// <summary>
			/// One shared redisplay request, sent on every touch.
			/// </summary>
			private static readonly RequestRedisplayValueEventArgs RedisplayRequest = new RequestRedisplayValueEventArgs();
			private readonly AssignableControl control;

			/// <summary>
			/// The name is the control's name plus ".Touch"; with prefix "A." on the encoder
			/// control this gives "A.FPAdaptor.Encoder.Touch", which matches EncoderTouchSuffix.
			/// </summary>
			public TouchFunction(AssignableControl control) : base(control.Id.Name + ".Touch", control.Id.Regularity, control.Id.Regular, control.Id.Index, DisplayAs.CheckBox, null, InputValidity.ListAnyValue, OutputValidity.AnyValue, DisplayUnits.None, LedColourType.Off, true)
			{
				this.control = control;
			}

			/// <summary>
			/// The input's value is ignored; any input only asks the control to redisplay.
			/// </summary>
			protected override void Input(ValueEventArgs e)
			{
				control.Send(RedisplayRequest);
			}
		}

		/// <summary>
		/// Receives errors for label values of unsupported types.
		/// </summary>
		private static readonly SeverityTraceSource labelTraceSource = new SeverityTraceSource("FunctionPanelLabelAdaptor", true);
		public const string TitleSuffix = "FPAdaptor.Title";
		public const string TopLeftSwitchSuffix = "FPAdaptor.TopLeftSwitch";
		public const string TopLeftLabelSuffix = "FPAdaptor.TopLeftLabel";
		public const string EncoderSuffix = "FPAdaptor.Encoder";
		private const string TouchSuffix = ".Touch";
		/// <summary>
		/// There is no control with this suffix; it names the touch function, which works through
		/// the encoder control.
		/// </summary>
		public const string EncoderTouchSuffix = "FPAdaptor.Encoder.Touch";
		public const string EncoderPressSuffix = "FPAdaptor.EncoderPress";
		public const string EncoderLabelSuffix = "FPAdaptor.EncoderLabel";
		public const string BottomLeftSwitchSuffix = "FPAdaptor.BottomLeftSwitch";
		public const string BottomLeftLabelSuffix = "FPAdaptor.BottomLeftLabel";
		public const string BottomRightSwitchSuffix = "FPAdaptor.BottomRightSwitch";
		public const string BottomRightLabelSuffix = "FPAdaptor.BottomRightLabel";

		private readonly EventAssignerControl titleControl;
		private readonly EventAssignerControl topLeftSwitchControl;
		private readonly EventAssignerControl topLeftLabelControl;
		private readonly EventAssignerControl encoderControl;
		private readonly EventAssignerControl encoderPressControl;
		private readonly EventAssignerControl encoderLabelControl;
		private readonly EventAssignerControl bottomLeftSwitchControl;
		private readonly EventAssignerControl bottomLeftLabelControl;
		private readonly EventAssignerControl bottomRightSwitchControl;
		private readonly EventAssignerControl bottomRightLabelControl;
		
		private readonly TitleFunction titleFunction;
		private readonly ForwardingFunction topLeftSwitchFunction;
		private readonly LabelFunction topLeftLabelFunction;
		private readonly ForwardingFunction encoderFunction;
		private readonly ForwardingFunction encoderPressFunction;
		private readonly TouchFunction encoderTouchFunction;
		private readonly LabelFunction encoderLabelFunction;
		private readonly ForwardingFunction bottomLeftSwitchFunction;
		private readonly LabelFunction bottomLeftLabelFunction;
		private readonly ForwardingFunction bottomRightSwitchFunction;
		private readonly LabelFunction bottomRightLabelFunction;

		public FunctionId TitleFunctionId
		{
			get { return titleFunction.Id; }
		}

		public FunctionId TopLeftSwitchFunctionId
		{
			get { return topLeftSwitchFunction.Id; }
		}

		public FunctionId TopLeftLabelFunctionId
		{
			get { return topLeftLabelFunction.Id; }
		}

		public FunctionId EncoderFunctionId
		{
			get { return encoderFunction.Id; }
		}

		public FunctionId EncoderPressFunctionId
		{
			get { return encoderPressFunction.Id; }
		}

		public FunctionId EncoderTouchFunctionId
		{
			get { return encoderTouchFunction.Id; }
		}

		public FunctionId EncoderLabelFunctionId
		{
			get { return encoderLabelFunction.Id; }
		}

		public FunctionId BottomLeftSwitchFunctionId
		{
			get { return bottomLeftSwitchFunction.Id; }
		}

		public FunctionId BottomLeftLabelFunctionId
		{
			get { return bottomLeftLabelFunction.Id; }
		}

		public FunctionId BottomRightSwitchFunctionId
		{
			get { return bottomRightSwitchFunction.Id; }
		}

		public FunctionId BottomRightLabelFunctionId
		{
			get { return bottomRightLabelFunction.Id; }
		}

		public ControlId TitleControlId
		{
			get { return titleControl.Id; }
		}

		public ControlId TopLeftSwitchControlId
		{
			get { return topLeftSwitchControl.Id; }
		}

		public ControlId TopLeftLabelControlId
		{
			get { return topLeftLabelControl.Id; }
		}

		public ControlId EncoderControlId
		{
			get { return encoderControl.Id; }
		}

		public ControlId EncoderPressControlId
		{
			get { return encoderPressControl.Id; }
		}

		public ControlId EncoderLabelControlId
		{
			get { return encoderLabelControl.Id; }
		}

		public ControlId BottomLeftSwitchControlId
		{
			get { return bottomLeftSwitchControl.Id; }
		}

		public ControlId BottomLeftLabelControlId
		{
			get { return bottomLeftLabelControl.Id; }
		}

		public ControlId BottomRightSwitchControlId
		{
			get { return bottomRightSwitchControl.Id; }
		}

		public ControlId BottomRightLabelControlId
		{
			get { return bottomRightLabelControl.Id; }
		}

		/// <summary>
		/// Builds all controls before any function, since each function is given its controls when
		/// it is built. Every control uses index 0.
		/// </summary>
		public FunctionPanelAdaptor(string namePrefix, AssignerRegularity regularity, int regular)
		{
			titleControl = new EventAssignerControl(namePrefix + TitleSuffix, regularity, regular, 0);
			topLeftSwitchControl = new EventAssignerControl(namePrefix + TopLeftSwitchSuffix, regularity, regular, 0);
			topLeftLabelControl = new EventAssignerControl(namePrefix + TopLeftLabelSuffix, regularity, regular, 0);
			encoderControl = new EventAssignerControl(namePrefix + EncoderSuffix, regularity, regular, 0);
			encoderPressControl = new EventAssignerControl(namePrefix + EncoderPressSuffix, regularity, regular, 0);
			encoderLabelControl = new EventAssignerControl(namePrefix + EncoderLabelSuffix, regularity, regular, 0);
			bottomLeftSwitchControl = new EventAssignerControl(namePrefix + BottomLeftSwitchSuffix, regularity, regular, 0);
			bottomLeftLabelControl = new EventAssignerControl(namePrefix + BottomLeftLabelSuffix, regularity, regular, 0);
			bottomRightSwitchControl = new EventAssignerControl(namePrefix + BottomRightSwitchSuffix, regularity, regular, 0);
			bottomRightLabelControl = new EventAssignerControl(namePrefix + BottomRightLabelSuffix, regularity, regular, 0);

			// The title function also reads the encoder control, whose values temporarily replace
			// the title.
			titleFunction = new TitleFunction(titleControl, encoderControl);
			topLeftSwitchFunction = new ForwardingFunction(topLeftSwitchControl);
			encoderFunction = new ForwardingFunction(encoderControl);
			encoderPressFunction = new ForwardingFunction(encoderPressControl);
			// The encoder control is shared by four functions: the encoder forward, touch, label
			// and title functions.
			encoderTouchFunction = new TouchFunction(encoderControl);
			bottomLeftSwitchFunction = new ForwardingFunction(bottomLeftSwitchControl);
			bottomRightSwitchFunction = new ForwardingFunction(bottomRightSwitchControl);
			
			// Each label function is given its own label control and the switch (or encoder)
			// control whose list values take priority as its legends.
			topLeftLabelFunction = new LabelFunction(topLeftLabelControl, topLeftSwitchControl);
			encoderLabelFunction = new LabelFunction(encoderLabelControl, encoderControl);
			bottomLeftLabelFunction = new LabelFunction(bottomLeftLabelControl, bottomLeftSwitchControl);
			bottomRightLabelFunction = new LabelFunction(bottomRightLabelControl, bottomRightSwitchControl);
		}
	}
}

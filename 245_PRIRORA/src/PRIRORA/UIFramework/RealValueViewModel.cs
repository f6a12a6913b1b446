using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Input;
using AttachedCommandBehavior;
using PRIRORA.GUIUtils;
using PRIRORA.GUIUtils.HelperClasses;
using PRIRORA.GUIUtils.Validation;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.Laws;
using PRIRORA.UtilsLib.Ranges;

namespace PRIRORA.UIFramework
{
	/// <summary>
	/// View-model for one real-valued control. Value is held in dB, and the Law maps it to a travel
	/// position from 0 to 10. Server updates are ignored while the user is touching the control.
	/// </summary>
	public class RealValueViewModel : PropertyViewModel<double>
	{
		public const double MinControlPosition = 0.0;
		public const double MaxControlPosition = 10.0;
		public const double ControlPositionRange = 10.0;
	
		private static readonly SeverityTraceSource s_trace = new GuiSeverityTraceSource("RealValueVM");

		private double _absoluteControlPosition;
		private MinMaxDoubleValidationRule _validationRule;
		private bool _isProcessingInput;
		private double _minimum;
		private double _maximum;
		private bool _infiniteRotationMode;
		private bool _topDownVerticalTravel;
		private bool _crossesZero;
		private double _zeroPosition;
		private ILaw _law;
		private string _displayEntryValue;
		/// <summary>
		/// Defaults to 1.0 so the travel is unscaled until a caller changes it.
		/// </summary>
		private double _travelMultiplier = 1.0;
		private string _displayUnits = string.Empty;
		
		public bool InDeltaMode { get; set; }
		public List<ValidationRule> ValidationRules { get; set; }

		public Action<bool> SendTouchSense { get; set; }

		public bool ServerValueUnclamped { get; private set; }

		public Double? LatestValueFromServer { get; private set; }

		public bool IsProcessingInput
		{
			get
			{
				return _isProcessingInput;
			}
			set
			{
				if ( value == _isProcessingInput )
				{
					return;
				}

				_isProcessingInput = value;
				OnPropertyChanged ( "IsProcessingInput" );
			}
		}

		/// <summary>
		/// The backing variable for InputValue.
		/// </summary>
		private double _inputValue;

		/// <summary>
		/// The backing variable for ControlPosition.
		/// </summary>
		private double _controlPosition;

		/// <summary>
		/// The value entered by the user (in dB), which can be out
		/// of range of the physical control.
		/// Note the setter will clamp the value to within the allowable range.
		/// </summary>
		/// <value>The input value.</value>
		public double InputValue
		{
			get
			{
				return _inputValue;
			}
			set
			{
				// Clamping happens before the position is computed, so the position never leaves
				// the travel even when the entry is out of range.
				var clampedValue = RangeLimitHelper.RangeLimit ( value, Minimum, Maximum );
				SetInputValue ( clampedValue );
				SetControlPosition ( ValueToControlPosition ( clampedValue ) );

				//important - we want to update the control's value stored in 'Value'
				//			even though we clamp it above, in case it's out of range.
				Value = value;
			}
		}

		/// <summary>
		/// A wrapper of InputValue, which maintains the "OFF" text, used by Display Screens.
		/// </summary>
		/// <value>The display entry value.</value>
		public string DisplayEntryValue
		{
			get
			{
				return _displayEntryValue;
			}
			set
			{
				if ( _displayEntryValue == value )
				{
					return;
				}

				// "OFF" in any case maps to Minimum. Any other text goes to double.Parse with the
				// current culture, which throws on text it cannot parse. The backing field is not
				// assigned here; SetDisplayString rebuilds it.
				double newValue = string.Equals ( value, "OFF", StringComparison.InvariantCultureIgnoreCase ) ? Minimum : double.Parse ( value );

				InputValue = newValue;
			}
		}

		/// <summary>
		/// The minimum value the control will reach along its travel.
		/// (not necessarily the minimum possible value that can be entered via SetInputValue)
		/// </summary>
		/// <value>The minimum.</value>
		public double Minimum
		{
			get
			{
				return _minimum;
			}
			private set
			{
				// Exact equality is used so that repeated assignments do not fire events or touch
				// the validation rule.
				if ( value == _minimum )
				{
					return;
				}

				_minimum = value;
				OnPropertyChanged ( "Minimum" );
				OnMinimumChanged();

				// The validation rule is created in the constructor, so Minimum can only change
				// after the rule exists.
				UpdateValidationRules ( false );
			}
		}

		/// <summary>
		/// The maximum value the control will reach along its travel.
		/// (not necessarily the maximum possible value that can be entered via SetInputValue)
		/// </summary>
		/// <value>The maximum.</value>
		public double Maximum
		{
			get
			{
				return _maximum;
			}
			private set
			{
				if ( value == _maximum )
				{
					return;
				}

				_maximum = value;
				OnPropertyChanged ( "Maximum" );
				OnMaximumChanged();

				UpdateValidationRules ( true );
			}
		}

		public double ValueAtMinimumControlPosition
		{
			get
			{
				// With no Law these fall back to Minimum and Maximum, which keeps bound endpoints
				// meaningful before a Law is assigned.
				return ( Law != null ) ? Law.ControlToFunction(MinControlPosition) : Minimum;
			}
		}

		public double ValueAtMaximumControlPosition
		{
			get
			{
				return ( Law != null ) ? Law.ControlToFunction(MaxControlPosition) : Maximum;
			}
		}

		/// <summary>
		/// Multiplier applied to the control's physical travel.
		/// </summary>
		/// <value>The travel multiplier.</value>
		public double TravelMultiplier
		{
			get
			{
				return _travelMultiplier;
			}
			set
			{
				if ( value == _travelMultiplier )
				{
					return;
				}

				_travelMultiplier = value;
				OnPropertyChanged ( "TravelMultiplier" );
			}
		}

		/// <summary>
		/// Whether the control continually spins.
		/// </summary>
		/// <value>true if in infinite rotation mode.</value>
		public bool InfiniteRotationMode
		{
			get
			{
				return _infiniteRotationMode;
			}
			set
			{
				if ( value == _infiniteRotationMode )
				{
					return;
				}
				
				_infiniteRotationMode = value;
				OnPropertyChanged ( "InfiniteRotationMode" );
			}
		}

		/// <summary>
		/// Specifies whether the control travels
		/// from Minimum to Maximum top-down.
		/// </summary>
		/// <value>true if top-down vertical travel</value>
		public bool TopDownVerticalTravel
		{
			get
			{
				return _topDownVerticalTravel;
			}
			set
			{
				if ( value == _topDownVerticalTravel )
				{
					return;
				}

				_topDownVerticalTravel = value;
				OnPropertyChanged ( "TopDownVerticalTravel" );
			}
		}

		public bool CrossesZero
		{
			get
			{
				return _crossesZero;
			}
			private set
			{
				if ( _crossesZero == value )
				{
					return;
				}

				_crossesZero = value;
				OnPropertyChanged ( "CrossesZero" );
			}
		}

		/// <summary>
		/// Specifies the text to display as the measurement.
		/// </summary>
		/// <value>The display units.</value>
		public string DisplayUnits
		{
			get
			{
				return _displayUnits;
			}
			set
			{
				if ( value == _displayUnits )
				{
					return;
				}

				_displayUnits = value;
				OnPropertyChanged ( "DisplayUnits" );
			}
		}

		/// <summary>
		/// The control position, along the control's travel.
		/// Position of the control, ranging from Min (0.0) to Max (10) positions.
		/// This property will invoke UpdateControlPositionAndValue(double newControlPositionOrDelta)
		/// to allow derived classes to handle mapping control position to value
		/// appropriately.
		/// </summary>
		/// <value>The control position.</value>
		public double ControlPosition
		{
			get
			{
				return _controlPosition;
			}
			set
			{
				UpdateControlPositionAndValue ( value );
			}
		}

		public double ZeroPosition
		{
			get
			{
				var zeroPos = _zeroPosition;
				return zeroPos;
			}
			private set
			{
				if ( value == _zeroPosition )
				{
					return;
				}

				_zeroPosition = value;
				OnPropertyChanged ( "ZeroPosition" );
				OnZeroPositionChanged();
			}
		}

		public ILaw Law
		{
			get
			{
				return _law;
			}
			set
			{
				// No equality check here, so assigning the same Law still recomputes the position
				// and raises all notifications.
				_law = value;

				// if we had a value from the server, calculate control
				// position again
				if ( LatestValueFromServer.HasValue && !IsProcessingInput )
				{
					var serverVal = LatestValueFromServer.Value;

					if ( ServerValueUnclamped )
					{
						// server values need to be clamped into range
						serverVal = RangeLimitHelper.RangeLimit ( serverVal, Minimum, Maximum );
					}

					// Only the position is recomputed. InputValue keeps the unclamped server
					// value.
					SetControlPosition ( ValueToControlPosition ( serverVal) );
				}

				if ( _law != null )
				{
					UpdateCross();
				}

				OnPropertyChanged ( "Law" );
				OnLawChanged();
				
				// Both endpoint properties depend on Law, so they are notified after every Law
				// change.
				OnPropertyChanged ( "ValueAtMinimumControlPosition" );
				OnPropertyChanged ( "ValueAtMaximumControlPosition" );
			}
		}

		public ICommand StartProcessingInputCommand { get; private set; }
		public ICommand StopProcessingInputCommand { get; private set; }
		public ICommand SetInputValueCommand { get; private set; }

		//Constructor
		public RealValueViewModel ( bool serverValueUnclamped = false )
		{
			// Stored before anything else. Both server paths read it to decide whether to clamp.
			ServerValueUnclamped = serverValueUnclamped;

			InitCommands();
			InitValidationRules();
		}

		/// <summary>
		/// In delta mode the argument is a relative movement. Otherwise it is an absolute position,
		/// clamped to 0..10 before it is converted back to a value.
		/// </summary>
		protected virtual void UpdateControlPositionAndValue ( double newControlPositionOrDelta )
		{
			if ( InDeltaMode )
			{
				// These values are deltas (only sent while processing input anyway)
				Value = newControlPositionOrDelta;
				_absoluteControlPosition += newControlPositionOrDelta;

				SetControlPosition ( _absoluteControlPosition );
			}
			else
			{
				var clampedControlPos = RangeLimitHelper.RangeLimit ( newControlPositionOrDelta, MinControlPosition, MaxControlPosition );
				var newValue = ControlPositionToValue ( clampedControlPos );
									
				SetInputValue ( newValue );
				SetControlPosition ( clampedControlPos );

				//important - we want to update the control's value stored in 'Value'
				//			even though we clamp it above, in case it's out of range.
				Value = newValue;
			}
		}

		private void InitCommands()
		{
			// Start allowing value updates from control position
			StartProcessingInputCommand = new AttachedCommandBehavior.SimpleCommand
			{
				ExecuteDelegate = OnStartProcessingInputCommand
			};
			// Stop allowing value updates from control position
			StopProcessingInputCommand = new AttachedCommandBehavior.SimpleCommand
			{
				ExecuteDelegate = OnStopProcessingInputCommand
			};
			// General purpose setter to enter a value
			SetInputValueCommand = new AttachedCommandBehavior.SimpleCommand
			{
				ExecuteDelegate = OnSetInputValueCommand
			};
		}

		/// <summary>
		/// The rule starts with the current Minimum and Maximum, both 0 at construction. The two
		/// setters then keep the same rule instance in step, so anything bound to ValidationRules
		/// sees later changes.
		/// </summary>
		private void InitValidationRules()
		{
			ValidationRules = new List<ValidationRule>();

			_validationRule = new MinMaxDoubleValidationRule
				{
					ValidRange = new MinMaxDoubleRangeChecker ( )
					{
						Minimum = Minimum,
						Maximum = Maximum
					}
				};
			ValidationRules.Add ( _validationRule );
		}

		/// <summary>
		/// Sets the input value internal and notifies listeners.
		/// (No control positions are altered by this method.)
		/// </summary>
		/// <param name="inputValue">Input value.</param>
		protected void SetInputValue ( double inputValue )
		{
			// Exact equality is used, so a changed position with the same value does not refresh
			// the text here. SetControlPosition refreshes it instead.
			if ( inputValue == _inputValue )
			{
				return;
			}

			_inputValue = inputValue;
			SetDisplayString();

			OnPropertyChanged ( "InputValue" );
			OnInputValueChanged();
		}

		/// <summary>
		/// Sets the display string.
		/// </summary>
		protected void SetDisplayString()
		{
			// note for display entry purposes, we use a string,
			// so we can include "OFF" text for min values.
			_displayEntryValue = ( _controlPosition == 0.0 ) ? "OFF" : Math.Round( _inputValue, 2).ToString(CultureInfo.CurrentCulture) + "dB";
			OnPropertyChanged( "DisplayEntryValue" );
		}

		/// <summary>
		/// Sets the control position, notifying listeners.
		/// </summary>
		/// <param name="controlPosition">Control position.</param>
		protected void SetControlPosition ( double controlPosition )
		{
			// An unchanged position returns early and leaves the display text alone.
			if ( controlPosition == _controlPosition )
			{
				return;
			}
			
			_controlPosition = controlPosition;
			SetDisplayString();
			
			OnPropertyChanged ( "ControlPosition" );
			OnControlPositionChanged();
		}

		/// <summary>
		/// Positions in the control's travel are mapped to/from 0->MaxPos range.
		/// </summary>
		/// <param name="value">Value.</param>
		public double ValueToControlPosition(double value)
		{
			if ( Law != null )
			{
				return Law.FunctionToControl(value);
			}
			else
			{
				s_trace.TraceEvent(TraceEventType.Error, 0, "ValueToControlPosition called, but Law is null. Returning MinControlPosition");
				// A missing Law is traced and then treated as the bottom of the travel rather than
				// throwing.
				return MinControlPosition;
			}
		}

		public double ControlPositionToValue ( double controlPosition )
		{
			if ( Law != null )
			{
				return Law.ControlToFunction(controlPosition);
			}
			else
			{
				s_trace.TraceEvent(TraceEventType.Error, 0, "ControlPositionToValue called, but Law is null. Returning Minimum");
				return Minimum;
			}
		}

		public void SetMinimumAndMaximum ( double minimum, double maximum )
		{
			// Minimum is set before Maximum, and UpdateCross runs last so ZeroPosition uses both
			// new bounds and the current Law.
			Minimum = minimum;
			Maximum = maximum;

			UpdateCross();
		}

		private void UpdateCross()
		{
			// hide the center line if the caller gave min/max bounds which are both
			// greater or less than 0.0
			if ( Minimum >= 0.0 )
			{
				CrossesZero = false;
				ZeroPosition = ValueToControlPosition ( Minimum );
			}
			else if ( Maximum <= 0.0 )
			{
				CrossesZero = false;
				ZeroPosition = ValueToControlPosition ( Maximum );
			}
			else
			{
				CrossesZero = true;
				ZeroPosition = ValueToControlPosition ( 0.0 );
			}
		}

		private void UpdateValidationRules ( bool maximum )
		{
			if ( maximum )
			{
				_validationRule.ValidRange.Maximum = Maximum;
			}
			else
			{
				_validationRule.ValidRange.Minimum = Minimum;
			}
		}

		public void StoreLatestValueFromServer ( double valueFromServer )
		{
			// Always stored, even during input, so the value can be replayed when the touch ends
			// or the Law changes.
			LatestValueFromServer = valueFromServer;
			OnValueChangedFromServer();
		}

		private void OnValueChangedFromServer()
		{
			if ( IsProcessingInput == true )
			{
				return;
			}

			if ( !LatestValueFromServer.HasValue )
			{
				return;
			}

			// InputValue is set unclamped so the true server value is displayed. Only the position
			// is clamped.
			SetInputValue ( LatestValueFromServer.Value );

			var serverVal = LatestValueFromServer.Value;

			if ( ServerValueUnclamped )
			{
				// server values need to be clamped into range
				serverVal = RangeLimitHelper.RangeLimit ( serverVal, Minimum, Maximum );
			}			

			SetControlPosition ( ValueToControlPosition ( serverVal ) );
			Display ( InputValue );
		}

		public virtual void StartProcessingInput()
		{
			// Input is refused while this model or any ancestor is Invalid. The touch-sense
			// callback is not sent in that case either.
			if ( InputValidity != InputValidity.InputInvalid )
			{
				// Resets the delta accumulator so each touch starts counting from 0.
				_absoluteControlPosition = 0.0;
				IsProcessingInput = true;

				if ( SendTouchSense != null )
				{
					SendTouchSense ( true );
				}
			}
		}

		public virtual void StopProcessingInput()
		{
			if ( IsProcessingInput )
			{
				if ( SendTouchSense != null )
				{
					SendTouchSense ( false );
				}

				IsProcessingInput = false;
				// Reapplies any server value that arrived and was held back during the touch.
				OnValueChangedFromServer();
			}
		}

		/// <summary>
		/// The Law setter recomputes from LatestValueFromServer, so that value is cleared first.
		/// Otherwise the position would be recomputed with a null Law.
		/// </summary>
		public void Reset()
		{
			LatestValueFromServer = null;
			Law = null;
			DisplayUnits = string.Empty;
		}

		/// <summary>
		/// Occurs when the minimum changed.
		/// </summary>
		public event EventHandler MinimumChanged;

		/// <summary>
		/// Called when the Minimum value's value changed.
		/// </summary>
		protected virtual void OnMinimumChanged()
		{
			if ( MinimumChanged != null )
			{
				MinimumChanged ( this, EventArgs.Empty );
			}
		}

		/// <summary>
		/// Occurs when the maximum changed.
		/// </summary>
		public event EventHandler MaximumChanged;

		/// <summary>
		/// Called when the Maximum value's value changed.
		/// </summary>
		protected virtual void OnMaximumChanged()
		{
			if ( MaximumChanged != null )
			{
				MaximumChanged ( this, EventArgs.Empty );
			}
		}

		/// <summary>
		/// Occurs when the input value changed.
		/// </summary>
		public event EventHandler InputValueChanged;

		/// <summary>
		/// Called when the InputValue's value changed.
		/// </summary>
		protected virtual void OnInputValueChanged()
		{
			if ( InputValueChanged != null )
			{
				InputValueChanged ( this, EventArgs.Empty );
			}
		}

		/// <summary>
		/// Occurs when the control position changed.
		/// </summary>
		public event EventHandler ControlPositionChanged;

		/// <summary>
		/// Called when the ControlPosition's value changed.
		/// </summary>
		protected virtual void OnControlPositionChanged()
		{
			if ( ControlPositionChanged != null )
			{
				ControlPositionChanged ( this, EventArgs.Empty );
			}
		}

		/// <summary>
		/// Occurs when the zero position changed.
		/// </summary>
		public event EventHandler ZeroPositionChanged;

		/// <summary>
		/// Called when the ZeroPosition's value changed.
		/// </summary>
		protected virtual void OnZeroPositionChanged()
		{
			if ( ZeroPositionChanged != null )
			{
				ZeroPositionChanged ( this, EventArgs.Empty );
			}
		}

		/// <summary>
		/// Occurs when the law changed.
		/// </summary>
		public event EventHandler LawChanged;

		/// <summary>
		/// Called when the Law's value changed.
		/// </summary>
		protected virtual void OnLawChanged()
		{
			if ( LawChanged != null )
			{
				LawChanged ( this, EventArgs.Empty );
			}
		}

		private void OnStartProcessingInputCommand ( object parameter )
		{
			StartProcessingInput();
		}

		private void OnStopProcessingInputCommand ( object parameter )
		{
			StopProcessingInput();
		}

		private void OnSetInputValueCommand ( object parameter )
		{
			// A non-double parameter is ignored, and so is a boxed value of another numeric type
			// such as int.
			if ( parameter is Double )
			{
				InputValue = (Double)parameter;
			}
		}
	}
}

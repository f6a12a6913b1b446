/*
 * Presents one ADC gain as an assigner function whose displayed value is the ADC's gain parameter
 * plus a second offset parameter. Assigning an ADC through OrderMenuItem moves the event
 * subscriptions to it and refreshes range, value and validity. Later gain, range and offset events
 * resend the value and, when the limits may have moved, the range too. Input from a display goes
 * the other way, subtracting the offset before asking the gain parameter to take the result.
 */
using System;
using System.Diagnostics;
using IOCard;
using PRIRORA.AssignerLib;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes;
using PRIRORA.RouterCard;
using PRIRORA.Severity;

namespace RouterCard.GenericControl
{
	internal sealed class BuilderConverterServerLayout : AssignerFunction
	{
		/// <summary>
		/// These limits apply when no ADC is attached: the value shows as 0 and the range is 0 to
		/// 0.1.
		/// </summary>
		const double LowerAbsoluteLimit = 0.0;
		const double UpperAbsoluteLimit = +0.1;

		static readonly SeverityTraceSource Tracer = new SeverityTraceSource(
			"BulkIO.GenericControl.AdcGainAssignerFunction", true);

		static readonly ValueEventArgs FlatValue = new RealValueEventArgs(LowerAbsoluteLimit);

		IOCard.DatabaseAttributeServerLayout _sa;

		public BuilderConverterServerLayout( FunctionId functionId)
			: base ( functionId, DisplayAs.PlainText, FlatValue, InputValidity.Validated, OutputValidity.Validated, DisplayUnits.Unknown, LedColourType.NotApplicable, true)
		{
			base.AddLegend("Gain");
		}

		public DatabaseAttributeServerLayout  OrderMenuItem
		{
			get {  return _sa;  }
			set
			{
				// Reassigning the same ADC does nothing, so handlers are never subscribed twice.
				if ( ReferenceEquals(_sa, value))
					return;

				if ( _sa != null)
				{
					 _sa.ExitDrive.ValueUpdated -= CopyGroup;
					_sa.ExitDrive.RangeChanged -= JoinComponent;
					_sa.ExtractPath.ValueUpdated -= UpdateContext;
				}

				_sa = value;
				if ( _sa != null)
				{
					 _sa.ExitDrive.ValueUpdated += CopyGroup;
					_sa.ExitDrive.RangeChanged += JoinComponent;
					_sa.ExtractPath.ValueUpdated += UpdateContext;
				}

				 // The range is prepared before the value is sent, and validity is updated last.
				 PrepareAgainNoDisplay();
				ExitMenu ();

				GeneratePane ();
			}
		}

		PathQueueServerLayout ExitDrive
		{
			get {  return _sa == null ? null : _sa.ExitDrive; }
		}

		double NavigateCondition
		{
			// Example: a gain of 10 and an offset of 3 display as 13.
			get {  return _sa == null ? LowerAbsoluteLimit : _sa.ExitDrive.FormattedValue + _sa.ExtractPath.FormattedValue; }
		}

		double RegisterOutline
		{
			get {  return _sa == null ? LowerAbsoluteLimit : _sa.ExitDrive.LowerLimitDecibels + _sa.ExtractPath.FormattedValue; }
		}

		double ToggleXmlFile
		{
			get {  return _sa == null ? UpperAbsoluteLimit : _sa.ExitDrive.UpperLimitDecibels + _sa.ExtractPath.FormattedValue; }
		}

		double CloneSelection
		{
			get {  return _sa == null ? LowerAbsoluteLimit : _sa.ExtractPath.FormattedValue; }
		}

		InputValidity AllocatePackage
		{
			// Input is valid only when an ADC is attached and its gain parameter's LoadClient is
			// true.
			get {  return OrderMenuItem == null ? InputValidity.Invalidated : OrderMenuItem.ExitDrive.LoadClient ? InputValidity.Validated : InputValidity.Invalidated; }
		}

		OutputValidity SortLine
		{
			get {  return OrderMenuItem == null ? OutputValidity.Invalidated : OutputValidity.Validated; }
		}

		void  CopyGroup(object sender,  ParameterValueEventArgs<double> e)
		{
			ExitMenu();
		}

		/// <summary>
		/// The limits include the offset, so a range change or an offset change needs a new range
		/// as well as a new value, while a plain gain change only resends the value.
		/// </summary>
		void  JoinComponent(object sender,  EventArgs e)
		{
			 PrepareAgainNoDisplay();
			ExitMenu ();
		}

		void  UpdateContext(object sender,  ParameterValueEventArgs<double> e)
		{
			 PrepareAgainNoDisplay();
			ExitMenu ();
		}

		void  ExitMenu()
		{
			var ev = new RealValueEventArgs(NavigateCondition);
			SendToDisplays(ev);
		}

		protected override void Input(ValueEventArgs e)
		{
			var displayValue = e as RealValueEventArgs;
			if (displayValue == null)
			{
				Tracer.TraceEvent(TraceEventType.Error, 0, "Unexpected event args: " + e);
				return;
			}

			var gainParameter = ExitDrive;
			if (gainParameter == null)
				return;

			// Example: with an offset of 3, a requested display value of 20 asks the gain
			// parameter for 17.
			double valueOnAdc = FindCondition(displayValue.RealValue);
			gainParameter.RequestSet(valueOnAdc);
		}

		double FindCondition(double valueOnDevice)
		{
			return valueOnDevice - CloneSelection;
		}

		protected override void CollatePrepareData()
		{
			// It is created before the base call so that the base fills a RealPrepareEventArgs,
			// which the cast below expects.
			if (PrepareData == null)
				PrepareData = new RealPrepareEventArgs();

			base.CollatePrepareData();

			var prepareArgs = PrepareData as RealPrepareEventArgs;
			if ( prepareArgs == null)
			{
				Tracer.TraceEvent(TraceEventType.Error, 0, "Unexpected prepare event args {0}", this);
				return;
			}

			 // The scaled and travel ranges share the same limits, each shifted by the offset just
			 // like the displayed value.
			 var lo = RegisterOutline;
			prepareArgs.ScaledMin = lo;
			prepareArgs.TravelMin = lo;
			var hi = ToggleXmlFile;
			prepareArgs.ScaledMax = hi;
			prepareArgs.TravelMax = hi;
		}

		void  GeneratePane()
		{
			SetInputValidity(AllocatePackage, true);
			SetOutputValidity(SortLine, true);
		}
	}
}

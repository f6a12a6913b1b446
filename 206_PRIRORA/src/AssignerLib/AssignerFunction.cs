namespace PRIRORA.AssignerLib
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using NetworkTypes;
	using Severity;
	using UtilsLib;

	/// <summary>
	/// The base class for a Assigner function.
	/// </summary>
	public abstract class AssignerFunction : AssignableFunction
	{
		/// <summary>
		/// The lock is static, so one lock is shared by all instances.
		/// </summary>
		private static readonly object TouchLock = new object();

		private InputValidity inputValidity;
		private OutputValidity outputValidity;

		private readonly DisplayAs displayAs; // The component's display/UI state.
		private LedColourType baseColour;
		private DisplayUnits displayUnits;
		private string[] legends;

		/// <summary>
		/// Null means untouched. Untouch sets it back to null when it empties, so Touched can test
		/// for null.
		/// </summary>
		private HashSet<short> touchedBy;
		private static readonly SeverityTraceSource Trace = new SeverityTraceSource(nameof(AssignerFunction));

		/// <summary>
		/// The default validity for new inputs.
		/// </summary>
		protected const InputValidity DefaultInputValidity = InputValidity.InputValid;

		/// <summary>
		/// The default validity for new outputs.
		/// </summary>
		protected const OutputValidity DefaultOutputValidity = OutputValidity.OutputValid;

		/// <summary>
		/// Construct the class.
		/// </summary>
		/// <param name="name">The function name. This name will appear in any REGULAR block.</param>
		/// <param name="regularity">The type of regular block the function appears in.</param>
		/// <param name="regular">If regularity is other than <see cref="AssignerRegularity.NotRegular"/>, this is the regular block the function appears in.</param>
		/// <param name="index">The index of the function within its regular block.</param>
		/// <param name="displayAs">The visual control type.</param>
		/// <param name="initialValue">The control's initial value.</param>
		/// <param name="inputValid">The control's input validity.</param>
		/// <param name="outputValid">The control's output validity.</param>
		/// <param name="displayUnits">Units for numeric controls.</param>
		/// <param name="baseColour">Controls base colour.</param>
		/// <param name="addFunction">Add the component to the network. Parameter is provided for test_code.</param>
		protected AssignerFunction(string name, AssignerRegularity regularity, int regular, int index, DisplayAs displayAs, ValueEventArgs initialValue = null, InputValidity inputValid = DefaultInputValidity, OutputValidity outputValid = DefaultOutputValidity, DisplayUnits displayUnits = DisplayUnits.DisplayUnitsUnknown, LedColourType baseColour = LedColourType.NotSet, bool addFunction = true)
			: this(new FunctionId(name, regularity, regular, index), displayAs, initialValue, inputValid, outputValid, displayUnits, baseColour, addFunction)
		{
		}

		/// <summary>
		/// Construct the class.
		/// </summary>
		/// <param name="functionId">Assigner function identifier.</param>
		/// <param name="displayAs">The visual control type.</param>
		/// <param name="initialValue">The control's initial value.</param>
		/// <param name="inputValid">The control's input validity.</param>
		/// <param name="outputValid">The control's output validity.</param>
		/// <param name="displayUnits">Units for numeric controls.</param>
		/// <param name="baseColour">Controls base colour.</param>
		/// <param name="addFunction">Add the component to the network. Parameter is provided for test_code.</param>
		protected AssignerFunction(FunctionId functionId, DisplayAs displayAs, ValueEventArgs initialValue = null, InputValidity inputValid = DefaultInputValidity, OutputValidity outputValid = DefaultOutputValidity, DisplayUnits displayUnits = DisplayUnits.DisplayUnitsUnknown, LedColourType baseColour = LedColourType.NotSet, bool addFunction = true)
			: base(functionId, initialValue)
		{
			this.displayAs = displayAs;
			inputValidity = inputValid;
			outputValidity = outputValid;
			this.displayUnits = displayUnits;
			this.baseColour = baseColour;
			// Registration happens here, before derived constructors set legends or other fields.
			if (addFunction) ((IAssignerInternals)Assigner.TheAssigner).RegisterFunction(this);
		}

		/// <summary>
		/// Gets the current input validity.
		/// </summary>
		protected InputValidity InputValid => inputValidity;

		/// <summary>
		/// Gets the current output validity.
		/// </summary>
		protected OutputValidity OutputValid => outputValidity;

		/// <summary>
		/// Gets the current base colour.
		/// </summary>
		protected LedColourType BaseColour => baseColour;

		/// <summary>
		/// Outputs diagnostic text.
		/// </summary>
		/// <param name="preamble">Preamble text to append.</param>
		/// <remarks>
		/// <para>Derived classes need not implement this, but should if they have specific output that they want to print.</para>
		/// <para>Derived implementations should call the base class method in order to print all the base class properties as well.</para>
		/// </remarks>
		public override void Show(string preamble)
		{
			base.Show(preamble);
			Console.WriteLine("{0}Input valid: {1}", preamble, inputValidity);
			Console.WriteLine("{0}Output valid: {1}", preamble, outputValidity);
			Console.WriteLine("{0}Display as: {1}", preamble, displayAs);
			Console.WriteLine("{0}Base colour: {1}", preamble, baseColour);
			Console.WriteLine("{0}Display units: {1}", preamble, displayUnits);
			if (legends != null)
			{
				Console.WriteLine("{0}Legends: [{1}]", preamble, legends.AsString(false, true));
			}
			else
			{
				Console.WriteLine("{0}No legends.", preamble);
			}
			if (touchedBy != null)
			{
				Console.WriteLine("{0}Touched by: [{1}]", preamble, PrepareEventArgs.TouchedByDiagString(touchedBy));
			}
			else
			{
				Console.WriteLine("{0}Not touched.", preamble);
			}
		}

		/// <summary>
		/// Called when the control's <see cref="NetworkTypes.InputValidity"/> changes.
		/// </summary>
		/// <param name="newInputValidity">The new <see cref="NetworkTypes.InputValidity"/>.</param>
		/// <remarks>
		/// <para>Derived classes should override this to implement the appropriate behaviour on an input validity change.</para>
		/// </remarks>
		protected virtual void OnInputValidityChanged(InputValidity newInputValidity)
		{
		}

		/// <summary>
		/// Adds a legend to the end of the legends array.
		/// </summary>
		/// <param name="legend">The legend to be added.</param>
		/// <remarks>
		/// <para>Control types that display legends will display them in the order they were added to this array.</para>
		/// <para>May be called during construction or at any other time.</para>
		/// </remarks>
		public void AddLegend(string legend)
		{
			if (legends == null)
			{
				// A new array is built each time, so arrays already placed in prepare data are not
				// altered.
				legends = new[] { legend };
			}
			else
			{
				var legendList = new List<string>(legends) { legend };
				legends = legendList.ToArray();
			}
		}

		/// <summary>
		/// Adds legends to the end of the legend array.
		/// </summary>
		/// <param name="legends">The legends to be added.</param>
		/// <remarks>
		/// <para>Control types that display legends will display them in the order they were added to this array.</para>
		/// <para>May be called during construction or at any other time.</para>
		/// </remarks>
		public void AddLegends(string[] legends)
		{
			if (this.legends == null)
			{
				// The caller's array is stored as it is, with no copy.
				this.legends = legends;
			}
			else
			{
				this.legends = this.legends.Concat(legends).ToArray();
			}
		}
		
		/// <summary>
		/// Replaces the complete legends array with the given array.
		/// </summary>
		/// <param name="newLegends">The new set of legends which will replace any set already in existence.</param>
		/// <param name="prepareAgain"><c>true</c> to call <see cref="PrepareAgain"/> after resetting the function data if required; else <c>false</c> to defer this to the next required <see cref="PrepareAgain"/>.</param>
		public void ReplaceLegends(string[] newLegends, bool prepareAgain = true)
		{
			legends = newLegends;
			if (prepareAgain) PrepareAgain();
		}

		/// <summary>
		/// Sets the input validity.
		/// </summary>
		/// <param name="validity">The validity setting to apply to input events on this <see cref="NetworkTypes.SurfaceId"/> ID <see cref="AssignableControl"/>.</param>
		/// <param name="prepareAgain"><c>true</c> to call <see cref="PrepareAgain"/> after resetting the function data if required; else <c>false</c> to defer this to the next required <see cref="PrepareAgain"/>.</param>
		/// <returns><c>true</c> if the validity has been changed, else <c>false</c> to indicate there has been no change.</returns>
		/// <remarks>
		/// <para>An invalid input will be ignored and will not be passed on to the <see cref="AssignableFunction"/> layer.</para>
		/// </remarks>
		public virtual bool SetInputValidity(InputValidity validity, bool prepareAgain = true)
		{
			var rebuild = false;
			if (validity != inputValidity)
			{
				inputValidity = validity;
				// PrepareAgain runs before the hook. The hook still runs when prepareAgain is
				// false.
				if (prepareAgain) PrepareAgain();
				rebuild = true;
				OnInputValidityChanged(inputValidity);
			}
			return rebuild;
		}

		/// <summary>
		/// Sets the output validity.
		/// </summary>
		/// <param name="validity">The validity setting to apply to <see cref="AssignableControl.Output"/> events on this class.</param>
		/// <param name="prepareAgain"><c>true</c> to call <see cref="PrepareAgain"/> after resetting the function data if required; else <c>false</c> to defer this to the next required <see cref="PrepareAgain"/>.</param>
		/// <returns><c>true</c> if the validity has been changed, else <c>false</c> to indicate there has been no change.</returns>
		/// <remarks>
		/// <para>Setting <see cref="NetworkTypes.OutputValidity.OutputValid"/> allows <see cref="AssignableControl.Output"/> to queue up messages for the Gateway and local appcode. Setting <see cref="NetworkTypes.OutputValidity.OutputInvalid"/> prevents calls to <see cref="AssignableControl.Output"/> from having any external effect.</para>
		/// </remarks>
		public virtual bool SetOutputValidity(OutputValidity validity, bool prepareAgain = true)
		{
			var rebuild = false;
			if (validity != outputValidity)
			{
				outputValidity = validity;
				if (prepareAgain) PrepareAgain();
				rebuild = true;
			}
			return rebuild;
		}

		/// <summary>
		/// Sets the display units.
		/// </summary>
		/// <remarks>
		/// <para>A call that changes the value of the control's <paramref name="displayUnits"/> will <see cref="PrepareAgain"/> to change the display.</para>
		/// </remarks>
		/// <param name="displayUnits">The control's new display units.</param>
		/// <param name="prepareAgain"><c>true</c> to call <see cref="PrepareAgain"/> after resetting the function data if required; else <c>false</c> to defer this to the next required <see cref="PrepareAgain"/>.</param>
		public void SetDisplayUnits(DisplayUnits displayUnits, bool prepareAgain = true)
		{
			if (displayUnits != this.displayUnits)
			{
				this.displayUnits = displayUnits;
				if (prepareAgain) PrepareAgain();
			}
		}

		/// <summary>
		/// Sets the base colour.
		/// </summary>
		/// <param name="baseColour">The control's new base colour.</param>
		/// <param name="prepareAgain"><c>true</c> to call <see cref="PrepareAgain"/> after resetting the function data if required; else <c>false</c> to defer this to the next required <see cref="PrepareAgain"/>.</param>
		public void SetBaseColour(LedColourType baseColour, bool prepareAgain = true)
		{
			if (baseColour != this.baseColour)
			{
				this.baseColour = baseColour;
				if (prepareAgain) PrepareAgain();
			}
		}

		/// <summary>
		/// Collate the prepare data.
		/// </summary>
		/// <remarks>
		/// <para>Derived classes should override this method, and call the base before collating their own data.</para>
		/// <para>After <see cref="CollatePrepareData"/> and base classes have been called and <see cref="AssignableFunction.PrepareData"/> is stable, the derived class should call <see cref="CheckPrepare"/> to ensure a valid state.</para>
		/// </remarks>
		protected override void CollatePrepareData()
		{
			// Derived classes may have created a subtype here already, so a new one is made only
			// when none exists.
			if (PrepareData == null) PrepareData = new PrepareEventArgs();
			PrepareData.InputValid = inputValidity;
			PrepareData.OutputValid = outputValidity;
			PrepareData.DisplayAs = displayAs;
			PrepareData.DisplayUnits = displayUnits;
			PrepareData.Legends = legends;
			PrepareData.BaseColour = baseColour;
			lock (TouchLock)
			{
				// A copy is taken under the lock, so later touches do not change prepare data that
				// has already been collated.
				PrepareData.TouchedBy = touchedBy != null ? new HashSet<short>(touchedBy) : null;
			}
		}

		/// <summary>
		/// Checks the integrity of the prepare data before allowing messages to be sent.
		/// </summary>
		protected override void CheckPrepare()
		{
			// NotSet values here mean the base CollatePrepareData never ran.
			if (PrepareData.InputValid == InputValidity.InputValidUnknown || PrepareData.OutputValid == OutputValidity.OutputValidUnknown)
			{
				throw new InvalidOperationException("Prepare data has not been correctly collated!" +
					" Has a derived class's CollatePrepareData not called the base class CollatePrepareData?");
			}
		}

		/// <summary>
		/// Collates and checks the prepare data, then prepares all controls with the given display action.
		/// </summary>
		private void Reprepare(PrepareDisplayAction displayAction)
		{
			// Carry out current method only if have done an initial create / construct, prepared our function's data
			// Otherwise it makes no sense to re-prepare a function that hasn't done any preparation.
			if (PrepareData != null)
			{
				// Collation must precede the check, and both must precede sending to the controls.
				CollatePrepareData();
				CheckPrepare();
				PrepareAllControls(displayAction);
			}
		}

		/// <summary>
		/// Takes the current function data, maps it to surface <see cref="Gui.Display"/> data, caches this equivalent copy, and then sends it to any surfaces.
		/// </summary>
		public void PrepareAgain()
		{
			Reprepare(PrepareDisplayAction.CallDisplay);
		}

		/// <summary>
		/// Takes the current function data, maps it to surface <see cref="Gui.Display"/> data, caches this equivalent copy, but does not send it on to any surfaces immediately.
		/// </summary>
		public void PrepareAgainNoDisplay()
		{
			Reprepare(PrepareDisplayAction.DontCallDisplay);
		}

		private bool UpdateTouchedBy(ValueEventArgs e)
		{
			var isChange = false;
			if (e is TouchValueEventArgs t)
			{
				if (t.TouchValue == TouchEventType.TouchOn)
				{
					lock (TouchLock)
					{
						touchedBy = touchedBy ?? new HashSet<short>();
						// Add returns false for a surface that is already present, so a duplicate
						// touch causes no reprepare.
						isChange = touchedBy.Add(t.SurfaceId);
					}
				}
				else if (t.TouchValue == TouchEventType.TouchOff)
				{
					lock (TouchLock)
					{
						if (touchedBy != null)
						{
							isChange = touchedBy.Remove(t.SurfaceId);
							// The set is never left empty, which keeps Touched equal to the set
							// having entries.
							if (touchedBy.Count == 0) touchedBy = null;
						}
					}
				}
				else
				{
					Trace.TraceEvent(TraceEventType.Error, 0, "AssignerFunction: Unknown touch value {0}", t.TouchValue);
				}
			}
			else
			{
				Trace.TraceEvent(TraceEventType.Error, 0, "AssignerFunction: Failed to process touch.");
			}
			return isChange;
		}

		/// <summary>
		/// Determines if the control has been touched by any <see cref="Surface"/> user.
		/// </summary>
		/// <value><c>true</c> if the control is being touched; else <c>false</c>.</value>
		public bool Touched => touchedBy != null;

		/// <summary>
		/// Determines if the control has been touched by the given <see cref="NetworkTypes.SurfaceId"/>.
		/// </summary>
		/// <param name="surfaceId">Surface ID of surface to check.</param>
		/// <returns><c>true</c> if the control has been touched by the given surface, else <c>false</c>.</returns>
		public bool TouchedBy(SurfaceId surfaceId)
		{
			lock (TouchLock)
			{
				// The SurfaceId is compared as a short, the same as the stored entries.
				return touchedBy != null && touchedBy.Contains((short)surfaceId);
			}
		}

		/// <summary>
		/// Returns a set of <see cref="NetworkTypes.SurfaceId"/> values that represent the surface IDs which currently touch the control.
		/// </summary>
		/// <returns>A set of surface IDs that currently touch the control. It will be <c>null</c> if no surface currently touches the control.</returns>
		public HashSet<short> TouchedBy()
		{
			lock (TouchLock)
			{
				if (touchedBy == null) return null;
				// A copy is returned so callers cannot change the tracked set outside the lock.
				return new HashSet<short>(touchedBy);
			}
		}

		/// <summary>
		/// Resets touch state.
		/// </summary>
		/// <param name="prepareData">The prepare data.</param>
		public static void ResetTouch(PrepareEventArgs prepareData)
		{
			prepareData.TouchedBy = null;
		}

		/// <summary>
		/// Receives input from a surface or local appcode.
		/// </summary>
		/// <param name="e"><see cref="NetworkTypes.ValueEventArgs"/>.</param>
		/// <remarks>
		/// <para>Derived classes implement this to change their behaviour based on the value the input receives.</para>
		/// </remarks>
		protected internal abstract override void Input(ValueEventArgs e);

		/// <summary>
		/// Receives input from a surface or local appcode.
		/// </summary>
		/// <param name="control"><see cref="AssignableControl"/> these input values have originated from, or <c>null</c> if from local appcode input.</param>
		/// <param name="e"><see cref="NetworkTypes.ValueEventArgs"/>.</param>
		internal override void PrintProject(AssignableControl control, ValueEventArgs e)
		{
			var isTouch = e is TouchValueEventArgs;
			// Touch events are handled even when input is not valid, so touch tracking stays
			// correct.
			if (inputValidity == InputValidity.InputValid || isTouch)
			{
				var startTimestampTicks = Stopwatch.GetTimestamp();
				if (isTouch && UpdateTouchedBy(e))
				{
					// Surfaces are re-sent display data only when the touch set actually changed.
					Reprepare(PrepareDisplayAction.CallDisplay);
				}
				base.PrintProject(control, e);
				var elapsedMilliseconds = StopwatchHelperFunctions.TimestampTicksToMilliseconds(Stopwatch.GetTimestamp() - startTimestampTicks);
				// Handling that takes more than 20 ms is logged as a warning, but it still
				// completes.
				if (elapsedMilliseconds > 20)
				{
					Trace.TraceEvent(TraceEventType.Warning, 0, "{0} took {1} to execute Input. TOO LONG!", this, elapsedMilliseconds);
				}
			}
		}
	}
}

namespace PRIRORA.AssignerLib
{
	using Severity;
	using NetworkTypes;
	using UtilsLib;

	/// <summary>
	/// Base class for an <see cref="DisableableAssignerFunction"/> taking a <see cref="NetworkTypes.IntValueEventArgs"/> on its <see cref="Input"/>.
	/// </summary>
	public abstract class IntAssignerFunction : DisableableAssignerFunction
	{
		/// <summary>
		/// This is an inclusive range that clamps input and is sent to the surfaces as travel
		/// limits. The default full int range means no clamping.
		/// </summary>
		private int minValue;
		private int maxValue;
		private static readonly SeverityTraceSource Trace = new SeverityTraceSource(nameof(IntAssignerFunction));

		/// <summary>
		/// <see cref="AssignerFunction.Input"/> will receive a <see cref="NetworkTypes.IntValueEventArgs"/>.
		/// </summary>
		/// <param name="e"><see cref="NetworkTypes.IntValueEventArgs"/> received.</param>
		protected abstract void IntInput(IntValueEventArgs e);

		/// <summary>
		/// Construct the class.
		/// </summary>
		/// <param name="name">The function name. This name will appear in any REGULAR block.</param>
		/// <param name="regularity">The type of regular block the function appears in.</param>
		/// <param name="regular">If regularity is other than <see cref="AssignerRegularity.NotRegular"/>, this is the regular block the function appears in.</param>
		/// <param name="index">The index of the function within its regular block.</param>
		/// <param name="displayAs">The visual control type.</param>
		/// <param name="initVal">The initial value; its value should be within <paramref name="min"/> and <paramref name="max"/>.</param>
		/// <param name="min">The minimum value the control accepts.</param>
		/// <param name="max">The maximum value the control accepts.</param>
		/// <param name="inputValid">The control's input validity.</param>
		/// <param name="outputValid">The control's output validity.</param>
		protected IntAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, DisplayAs displayAs = DisplayAs.DisplayAsInt, IntValueEventArgs initVal = null, int min = int.MinValue, int max = int.MaxValue, InputValidity inputValid = InputValidity.InputValid, OutputValidity outputValid = OutputValidity.OutputValid)
			: base(name, regularity, regular, index, displayAs, initVal, inputValid, outputValid)
		{
			minValue = min;
			maxValue = max;
		}

		/// <summary>
		/// Replaces the range for the control.
		/// </summary>
		/// <param name="min">The minimum value the control accepts.</param>
		/// <param name="max">The maximum value the control accepts.</param>
		public void SetRange(int min, int max)
		{
			minValue = min;
			maxValue = max;
			// The new limits reach the surfaces only through prepare data. Before the first
			// prepare, this call changes only the stored range.
			PrepareAgain();
		}

		/// <summary>
		/// Receives input from a surface or local appcode.
		/// </summary>
		/// <param name="e"><see cref="NetworkTypes.IntValueEventArgs"/>.</param>
		protected internal override void Input(ValueEventArgs e)
		{
			if (e is IntValueEventArgs i)
			{
				var value = i.IntValue;
				// Clamp example with min 0 and max 10: 15 becomes 10 and -3 becomes 0. If min is
				// above max, values below min become min.
				if (value < minValue) value = minValue;
				else if (value > maxValue) value = maxValue;
				// A fresh args object is passed, carrying only the clamped value.
				IntInput(new IntValueEventArgs(value));
			}
			else
			{
				// Input that is not an int is logged and dropped, and IntInput is not called.
				Trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "{0} Input received value of unsupported type {1}.", Id, e.GetType());
			}
		}

		/// <summary>
		/// Collate the value data in the prepare data.
		/// </summary>
		/// <remarks>
		/// <para>Derived classes should override this method, and call the base before collating their own data.</para>
		/// <para>After <see cref="AssignerFunction.CollatePrepareData"/> and base classes have been called and <see cref="PrepareData"/> is stable, the derived class should call <see cref="AssignerFunction.CheckPrepare"/> to ensure a valid state.</para>
		/// </remarks>
		protected override void CollatePrepareData()
		{
			// This creates the int-specific type before the base runs, so the base fills common
			// fields into this object instead of creating a plain PrepareEventArgs.
			if (PrepareData == null) PrepareData = new IntPrepareEventArgs();
			var prepareIntData = PrepareData as IntPrepareEventArgs;
			PriroraAssert.Assert(prepareIntData != null);
			prepareIntData.TravelMin = minValue;
			prepareIntData.TravelMax = maxValue;
			// The base runs after the travel fields are set and overwrites only the common fields.
			base.CollatePrepareData();
		}
	}
}

using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
	/// <summary>This AssignerFunction derivative provides for a single real number value with a XXXXXdisable/enable-able input.</summary>
	public abstract class RealAssignerFunction : DisableableAssignerFunction
	{
		private readonly double _TravelMin;
		private readonly double _TravelMax;
		private readonly double _AccelerateBelow;
		private readonly double _AccelerateAbove;
		private bool _TravelInverted;


		/// <summary>Initialise a new instance of this class.</summary>
		protected RealAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, DisplayAs displayAs,
									   double initialValue, double minValue, double maxValue,
									   double accelerateBelow = double.NaN, double accelerateAbove = double.NaN,
									   InputValidity inputValid = InputValidity.XXXXXenabled, DisplayUnits displayUnits = DisplayUnits.Absolute,
									   LedColourType baseColour = LedColourType.ColourRed,
									   bool inverted = false)
			: base(name, regularity, regular, index, displayAs, new RealValueEventArgs(initialValue),
				   inputValid, OutputValidity.XXXXXenabled, displayUnits, baseColour)
		{
			_TravelMin = minValue;
			_TravelMax = maxValue;
			_AccelerateBelow = accelerateBelow;
			_AccelerateAbove = accelerateAbove;
			// Only the inversion can change after construction; the travel and acceleration limits
			// are fixed.
			_TravelInverted = inverted;
		}

		/// <summary>Sets _TravelInverted and optionally reissues the prepare data.</summary>
		public void SetInverted(bool inverted, bool prepareAgain = false)
		{
			// An unchanged value never triggers PrepareAgain, even when prepareAgain is true.
			if (_TravelInverted != inverted)
			{
				_TravelInverted = inverted;
				if (prepareAgain)
				{
					PrepareAgain();
				}
			}
		}

		/// <summary>EXTENSIBILITY HOOK: Collate the prepare data for returning to the caller of GetPrepareData - overriden by virtually all AssignerFunctions.</summary>
		protected override void CollatePrepareData()
		{
			if (PrepareData == null)
			{
				PrepareData = new RealPrepareEventArgs();
			}

			RealPrepareEventArgs preData = (RealPrepareEventArgs)PrepareData;
			// Scaled limits always equal travel limits here. For min 0 and max 100, both pairs
			// become 0 and 100.
			preData.TravelMin = preData.ScaledMin = _TravelMin;
			preData.TravelMax = preData.ScaledMax = _TravelMax;
			preData.AccelerateBelow = _AccelerateBelow;
			preData.AccelerateAbove = _AccelerateAbove;
			preData.TravelInverted = _TravelInverted;
			base.CollatePrepareData();
		}
	}
}

/*
 * Holds the range, scaling and travel settings of a real-valued assigner function and copies them
 * into a RealPrepareEventArgs when prepare data is collated. The constructor stores the settings.
 * SetInverted, UpdateMinMax and SetTravelMultiplier change some of them later and may call
 * PrepareAgain so that linked displays receive the new values. CollatePrepareData reuses an
 * existing PrepareData object, so a subclass can install a derived prepare type before calling
 * down to it, as ScrollInputRealOutputAssignerFunction does.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
    public abstract class RealAssignerFunction : DisableableAssignerFunction
    {
        protected const double DefaultTravelMultiplier = 1.0;
        protected const ScaleType DefaultScaleType = ScaleType.Linear;

        /// <summary>
        /// The travel range; subclasses can read it but can change it only through UpdateMinMax.
        /// </summary>
        protected double MinValue { get; private set; }
        protected double MaxValue { get; private set; }
        /// <summary>
        /// NaN means no acceleration threshold was given; the value is passed to the prepare data
        /// unchanged.
        /// </summary>
        private readonly double accelerateBelow;
        private readonly double accelerateAbove;

        private bool inverted;
        /// <summary>
        /// NaN means the scaled range falls back to the travel range in CollatePrepareData.
        /// </summary>
        private readonly double minScaledValue;
        private readonly double maxScaledValue;
        private double travelMultiplier;
        private readonly ScaleType scaleType;
        private readonly double skew;


        protected RealAssignerFunction(string name, AssignerRegularity regularity, int regular, int index,
            DisplayAs displayAs, double initialValue, double minValue, double maxValue,
            double accelerateBelow = double.NaN, double accelerateAbove = double.NaN,
            double minScaledValue = double.NaN, double maxScaledValue = double.NaN,
            InputValidity inputValid = InputValidity.InputValid,
            DisplayUnits displayUnits = DisplayUnits.DisplayUnitsUnknown, LedColourType baseColour = LedColourType.NotSet,
            bool inverted = false, double travelMultiplier = DefaultTravelMultiplier, 
            ScaleType scaleType = DefaultScaleType, double skew = 1.0)
            : base(name, regularity, regular, index, displayAs, new RealValueEventArgs(initialValue), inputValid, OutputValidity.OutputValid, displayUnits, baseColour)
        {
            MinValue = minValue;
            MaxValue = maxValue;
            this.accelerateBelow = accelerateBelow;
            this.accelerateAbove = accelerateAbove;
            this.minScaledValue = minScaledValue;
            this.maxScaledValue = maxScaledValue;
            this.inverted = inverted;
            this.travelMultiplier = travelMultiplier;
            this.scaleType = scaleType;
            this.skew = skew;
        }

        /// <summary>
        /// Nothing happens when the flag already matches, so a repeated call never triggers
        /// PrepareAgain; with prepareAgain false the new value only reaches displays at the next
        /// collation.
        /// </summary>
        public void SetInverted(bool inverted, bool prepareAgain = false)
        {
            if (this.inverted != inverted)
            {
                this.inverted = inverted;

                if (prepareAgain)
                {
                    PrepareAgain();
                }
            }
        }

        /// <summary>
        /// Unlike the other setters, this calls PrepareAgain unconditionally.
        /// </summary>
        protected void UpdateMinMax(double min, double max)
        {
            MinValue = min;
            MaxValue = max;

            PrepareAgain();
        }

        /// <summary>
        /// Defaults to preparing again, the opposite default from SetInverted.
        /// </summary>
        protected void SetTravelMultiplier(double travelMultiplier, bool prepareAgain = true)
        {
            this.travelMultiplier = travelMultiplier;

            if (prepareAgain)
            {
                PrepareAgain();
            }
        }

        protected override void CollatePrepareData()
        {
            // Keeps a PrepareData a subclass has already set, so the cast below yields that object
            // when it derives from RealPrepareEventArgs.
            PrepareData ??= new RealPrepareEventArgs();

            var rpargs = PrepareData as RealPrepareEventArgs;
            rpargs.TravelMin = MinValue;
            rpargs.TravelMax = MaxValue;
            // Example: a NaN minScaledValue with MinValue 0 gives ScaledMin 0, while a
            // minScaledValue of 10 gives ScaledMin 10.
            rpargs.ScaledMin = double.IsNaN(minScaledValue) ? MinValue : minScaledValue;
            rpargs.ScaledMax = double.IsNaN(maxScaledValue) ? MaxValue : maxScaledValue;
            rpargs.AccelerateBelow = accelerateBelow;
            rpargs.AccelerateAbove = accelerateAbove;
            rpargs.TravelInverted = inverted;
            rpargs.TravelMultiplier = travelMultiplier;
            rpargs.MappingScale = scaleType;
            rpargs.Skew = skew;

            // The base collation runs only after the real-specific fields are filled in.
            base.CollatePrepareData();
        }
    }
}

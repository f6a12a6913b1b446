/*
 * Defines a real-valued generic function that defaults to 20000 and registers a knob on a
 * logarithmic scale with StandardLegends.LpfFreqLegends. Its storage and grouping are factor-based
 * where the linear siblings use offset-based ones, and each hardware update calls GenerateView on
 * the held IconSet.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// The base receives 200 and 20000 followed by NaN and 19999, so the default of 20000 equals
    /// the larger of the first pair.
    /// </summary>
    internal class ToolbarFactory : RealGenericFunction
    {
        // Constants
        private static readonly RealValueEventArgs lastUrl = new RealValueEventArgs(20000);
        private const double windowLength = 20000.0;

        // Fields
        private readonly IconSet wrapperLength;

        // Constructors
        public ToolbarFactory(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, IconSet nodeLength) : base(lastUrl, 200, 20000, double.NaN, 19999, false)
        {
            wrapperLength = nodeLength;

            SetFunctions(
                      new KnobGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap, DisplayAs.NumericInteger5, StandardLegends.LpfFreqLegends, this, false, ScaleType.Logarithmic, double.NaN, double.NaN, 1, DisplayUnits.Created, KnobGenericAssignerFunction.LinkBehaviour.LimitRelativeValueRange),
                      new FactorRealSnapshotStorageGenericStorage(this, wrapperLength.AutoSection),
                      new FactorRelativeMasterSlaveGenericGrouping(this)
                      );
        }

        // Methods
        protected override void UpdateHardware()
        {
            wrapperLength.GenerateView();
        }
    }
}

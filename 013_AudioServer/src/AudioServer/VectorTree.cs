/*
 * Defines a real-valued generic function with default 0 and the pair -42 and 12 passed to the
 * base. It registers a signed knob with its own two labels, offset-based snapshot storage and
 * offset-relative grouping, and each hardware update calls FindReference on the held IconSet.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class VectorTree : RealGenericFunction
    {
        // Constants
        private static readonly RealValueEventArgs lastUrl = new RealValueEventArgs(0);
        private static readonly string[] childSession = { "DkGn", "Duck Gain" };

        // Fields
        private readonly IconSet wrapperLength;

        // Constructors
        public VectorTree(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, IconSet nodeLength) : base(lastUrl, -42, 12, double.NaN, double.NaN, false)
        {
            // Stored before SetFunctions because the snapshot storage is built from this IconSet's
            // AutoSection.
            wrapperLength = nodeLength;

            SetFunctions(
                      new KnobGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap, DisplayAs.NumericSigned3, childSession, this, false, ScaleType.Linear, double.NaN, double.NaN, 1, DisplayUnits.Created, KnobGenericAssignerFunction.LinkBehaviour.LimitRelativeValueRange),
                      new OffsetRealSnapshotStorageGenericStorage(this, wrapperLength.AutoSection),
                      new OffsetRelativeMasterSlaveGenericGrouping(this)
                      );
        }

        // Methods
        protected override void UpdateHardware()
        {
            wrapperLength.FindReference();
        }
    }
}

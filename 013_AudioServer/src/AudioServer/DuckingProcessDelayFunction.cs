/*
 * Defines the ducker's key delay as a real-valued control whose base receives 0.0 to start,
 * followed by 0.0 and 7680.0, and whose value is shown in milliseconds. A static check ties the
 * 7680 ceiling to the process's external key delay maximum. The knob assigner is built first so
 * its display units can be switched before SetFunctions stores it with offset snapshot storage and
 * offset-relative grouping. Hardware updates go to the parent's IncreaseBookmark.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class DuckingProcessDelayFunction : IntRealGenericFunction
    {
        private static readonly string[] Paths = { "Dly", "Key Delay", "Ext Key Delay" };
        private static readonly RealValueEventArgs InitialValue = new RealValueEventArgs(0.0);
        private static readonly double MaxKeyDelay = 7680.0;

        /// <summary>
        /// Runs once before the type is first used and after MaxKeyDelay's initializer, so the
        /// assertion compares 7680; raising MaxKeyDelay above
        /// PrimarySourceExpanderProcess.MaxExtKeyDelay trips it.
        /// </summary>
        static DuckingProcessDelayFunction()
        {
            PriroraAssert.Assert(MaxKeyDelay <= PrimarySourceExpanderProcess.MaxExtKeyDelay, "PSE external key delay max out of range");
        }

        private readonly ToolbarDictionary _parent;

        public DuckingProcessDelayFunction(string nameToken, AssignerRegularity regularity,
            int regular, int instance, ToolbarDictionary parent)
            : base(InitialValue, 0.0, MaxKeyDelay)
        {
            _parent = parent;
            KnobGenericAssignerFunction knobGenericAssignerFunction = 
                new KnobGenericAssignerFunction(
                    nameToken,
                    regularity, 
                    regular,
                    instance,
                    DisplayAs.DisplayAsDelay,
                    Paths,
                    this,
                    false,
                    ScaleType.Linear,
                    double.NaN,
                    double.NaN,
                    1.0,
                    DisplayUnits.DisplayUnitsUnknown,
                    KnobGenericAssignerFunction.LinkBehaviour.Offset,
                    false,
                    false,
                    1.0);
            // Overrides the DisplayUnitsUnknown passed to the constructor above.
            knobGenericAssignerFunction.SetDisplayUnits(DisplayUnits.DisplayUnitsMilliseconds, true);
            SetFunctions(
                knobGenericAssignerFunction,
                new OffsetRealSnapshotStorageGenericStorage(this, _parent.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            _parent.IncreaseBookmark();
        }
    }
}

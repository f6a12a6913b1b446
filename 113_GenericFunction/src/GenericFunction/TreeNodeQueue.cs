using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// Analogue function that clamps incoming real values to the store's range and carries the
    /// inversion, scaling, acceleration and multiplier settings into the prepare data.
    /// </summary>
    public class TreeNodeQueue : PartitionStream
    {
        //Analogue Assembler Function
        private readonly bool inverted; //a value of true indicates that the input should be negated or subtracted from zero
        private readonly ScaleType scaleType;
        private readonly double accelerateBelow;
        private readonly double accelerateAbove;
        /// <summary>
        /// Not readonly, because FindRegistry can change it after construction, which triggers a
        /// fresh prepare.
        /// </summary>
        private double multiplier;

        /// <summary>
        /// Simple assigner class used for analogue functions, without specialisations for strings or switches
        /// </summary>
        /// <param name="functionId">A formally constructed function ID object containing the identity of the function, the address and the indices</param>
        /// <param name="displayAs">The pane that the function will be shown in (such as Input, Output)</param>
        /// <param name="menuPath">The menu class that the class should be shown in, represented as an array of strings for convenience</param>
        /// <param name="store">The unmanaged store of data in the control system that this function should connect to</param>
        /// <param name="inverted">A flag to specify that the function contents should be displayed in the opposite form to it input (i.e a value of 10 would be displayed as -10)</param>
        /// <param name="scaleType">Set to a scaling type from the enumeration to map the number to another scale</param>
        /// <param name="accelerateBelow">Whether to use accelerating conversion below the active-range</param>
        /// <param name="accelerateAbove">Whether to use accelerating conversion above the active-range</param>
        /// <param name="multiplier">Additional multiplier to apply to analogue inputs from gain function</param>
        /// <param name="displayUnits">The units the value is displayed in</param>
        public TreeNodeQueue(FunctionId functionId, DisplayAs displayAs, string[] menuPath, StoreProvider store, bool inverted = false, ScaleType scaleType = ScaleType.Identity, double accelerateBelow = double.NaN, double accelerateAbove = double.NaN, double multiplier = 1, DisplayUnits displayUnits = DisplayUnits.Linear)
            : base(functionId, displayAs, menuPath, store, displayUnits)
        {
            this.inverted = inverted;
            this.scaleType = scaleType;
            this.accelerateBelow = accelerateBelow;
            this.accelerateAbove = accelerateAbove;
            this.multiplier = multiplier;
        }

        /// <summary>
        /// Convenience overload that builds the FunctionId from its parts and passes every other
        /// argument through unchanged.
        /// </summary>
        public TreeNodeQueue(string name, AssignerRegularity regularity, int address, int index, DisplayAs displayAs, string[] menuPath, StoreProvider store,
                             bool inverted = false, ScaleType scaleType = ScaleType.Identity, double accelerateBelow = double.NaN, double accelerateAbove = double.NaN, double multiplier = 1,
                             DisplayUnits displayUnits = DisplayUnits.Linear) : this(new FunctionId(name, regularity, address, index), displayAs, menuPath, store, inverted,
                                                                                scaleType, accelerateBelow, accelerateAbove, multiplier, displayUnits)
        {
        }

        private static SeverityTraceSource trace = new SeverityTraceSource("KnobGenericAssignerFunction", true);

        /// <summary>
        /// A flag to specify that the function contents should be displayed in the opposite form to it input (i.e a value of 10 would be displayed as -10)
        /// </summary>
        public bool AllocateMemory
        {
            get { return inverted; }
        }

        /// <summary>
        /// Set to a scaling type from the enumeration to map the number to another scale - the analogMin is the lowest value in the native scale, whilst the mapMax is the highest.
        /// </summary>
        public ScaleType InsertPane
        {
            get { return scaleType; }
        }

        /// <summary>
        /// Linear OR 3K3 - Whether to use accelerating conversion below the active-range
        /// </summary>
        public double ReduceTextFile
        {
            get { return accelerateBelow; }
        }

        /// <summary>
        /// Linear OR 3K3 - Whether to use accelerating conversion above the active-range
        /// </summary>
        public double BatchBuildDevice
        {
            get { return accelerateAbove; }
        }

        /// <summary>
        /// Gets or sets the additional multiplier to apply to analogue inputs
        /// from this function.
        /// </summary>
        public double FindRegistry
        {
            get { return multiplier; }
            // Re-running prepare makes the new multiplier reach the prepare data at once instead
            // of waiting for the next prepare.
            set { multiplier = value; PrepareAgain(); }
        }

        /// <summary>
        /// Clamps the linked raw value to the store's range. For example, with a range of 0 to 10,
        /// an input of 12 gives 10 and an input of -3 gives 0. A value inside the range passes
        /// through unchanged.
        /// </summary>
        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawVal, out bool ignoreAction)
        {
            ignoreAction = false;
            var linkedPos = linkedRawVal as RealValueEventArgs;
            // A non-real input is logged with the stack trace and then thrown, not ignored, so a
            // mismatched link shows up at the caller.
            if (linkedPos == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "linkedRawVal is not a RealValueEventArgs");
                trace.TraceEvent(TraceEventType.Error, 0, "StackTrace:\n{0}", Environment.StackTrace);
                throw new ArgumentOutOfRangeException("linkedRawVal is not a RealValueEventArgs");
            }
            var store = SplitDomain as StoreProvider;
            if (store == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "genericFunc isn't a RealGenericFunction - Not limiting range");
                throw new InvalidOperationException("genericFunc isn't a RealGenericFunction");
            }
            // The upper bound is tested first, so if HideSolution were greater than ChangeCommand,
            // every value above ChangeCommand would come out as ChangeCommand.
            var limited = linkedPos.RealValue > store.ChangeCommand ? store.ChangeCommand :
                linkedPos.RealValue < store.HideSolution ? store.HideSolution : linkedPos.RealValue;

            return new RealValueEventArgs(limited);
        }

        public override ValueEventArgs TestDirectory(ValueEventArgs displayValue, ValueEventArgs ungroupedValue, ValueEventArgs rawValue)
        {
            var displayReal = displayValue as RealValueEventArgs;
            var rawReal = rawValue as RealValueEventArgs;
            // On a type mismatch the display value is returned unchanged instead of throwing. If
            // either argument is null, the GetType call in the trace throws.
            if (displayReal == null || rawReal == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "ConvertToOutput called, but value isn't RealValueEventArgs {0} {1}", displayValue.GetType(), rawValue.GetType());
                return displayValue;
            }
            return new DisplayRealValueEventArgs(displayReal.RealValue, rawReal.RealValue);
        }

        /// <summary>
        /// Override to provide the prepare method of the function with the members of this class (IO,OUT,I-MENU,MAX,MIN)
        /// </summary>
        protected override void CollatePrepareData()
        {
            // Reuses the existing prepare object when it is already a RealPrepareEventArgs and
            // replaces it with a new one otherwise.
            var rpe = PrepareData as RealPrepareEventArgs;
            if (rpe == null)
            {
                rpe = new RealPrepareEventArgs();
                PrepareData = rpe;
            }
            // These casts assume SplitDomain is a StoreProvider; any other type throws
            // InvalidCastException here.
            rpe.TravelMin = ((StoreProvider)SplitDomain).HideSolution;
            rpe.TravelMax = ((StoreProvider)SplitDomain).ChangeCommand;
            rpe.TravelMultiplier = FindRegistry;
            rpe.TravelInverted = AllocateMemory;
            rpe.MappingScale = InsertPane;
            rpe.AccelerateBelow = ReduceTextFile;
            rpe.AccelerateAbove = BatchBuildDevice;
            rpe.ScaledMin = ((StoreProvider)SplitDomain).ListFunction;
            rpe.ScaledMax = ((StoreProvider)SplitDomain).PrintSelection;
            // The base call comes last, after all the fields above have been filled in.
            base.CollatePrepareData();
        }
    }
}

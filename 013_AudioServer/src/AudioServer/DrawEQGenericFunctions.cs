/*
 * Generic functions that store block settings and pass changes back to the owning block. One holds
 * the whole drawn-EQ node state; the others are per-band knobs for a time in seconds and for a
 * frequency. Each UpdateHardware calls a method on its owner to apply the value.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    class DrawEQStateGenericFunction : GenericFunction
    {
        #region Constructor, Destructor
        /// <summary>
        /// One shared empty state serves as the default for every instance.
        /// </summary>
        private static readonly DrawEQStateValueEventArgs defaultValue = new DrawEQStateValueEventArgs(new DrawEQState());

        private readonly DrawEQBlock block;

        public DrawEQStateGenericFunction(string name, int regular, AssignerRegularity regularity, int index, DrawEQBlock block) :
            base(defaultValue, false)
        {
            SetFunctions(new NoGenericAssignerFunction(name, regularity, regular, index, this), new SnapshotStorageGenericStorage(this, block.AutoSection, null), new LinkToMasterSlaveGenericGrouping(this));
            this.block = block;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns the current value as state arguments, or null if it is of another type;
        /// HideFunction checks for that null.
        /// </summary>
        public DrawEQStateValueEventArgs LoadDatabase
        {
            get
            {
                return base.CurrentValue as DrawEQStateValueEventArgs;
            }
        }
        #endregion

        #region Public Methods
        protected override void UpdateHardware()
        {
            block.HideFunction();
        }
        #endregion
    }

    /// <summary>
    /// Knob from 0.03 to 100, shown in seconds with a default of 1.0; its UpdateHardware passes the
    /// band index to the owner's DeleteGroup.
    /// </summary>
    class EmulatorStack : RealGenericFunction
    {
        private readonly int bandIndex;
        private readonly ConfigCollection owner;

        public EmulatorStack(string name, AssignerRegularity regularity, int regular, int index, ConfigCollection owner) :
            base(defaultValue, 0.03, 100, double.NaN, double.NaN, false)
        {
            this.owner = owner;
            // The function index is 1-based, while the owner's band index is 0-based.
            this.bandIndex = index - 1;

            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.DisplayAsTime, StandardLegends.DynAttackLegends, this, false, ScaleType.Linear, double.NaN, double.NaN, 1.0, DisplayUnits.DisplayUnitsSeconds),
                         new OffsetRealSnapshotStorageGenericStorage(this, owner.AutoSection, null), 
                         new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// As a static field it is initialised before any constructor passes it to the base, even
        /// though it is declared after the constructor.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(1.0);
        protected override void UpdateHardware()
        {
            owner.DeleteGroup(bandIndex);
        }
    }

    /// <summary>
    /// Frequency knob from 20 Hz to 20 kHz on a logarithmic scale; the sensitivity is passed
    /// through to the knob.
    /// </summary>
    class Symbol : RealGenericFunction
    {
        private readonly int bandIndex;
        private readonly ConfigCollection owner;

        public Symbol(string name, AssignerRegularity regularity, int regular, int index, double defaultFrequency, ConfigCollection owner, double sensitivity = 1.0) :
            base(new RealValueEventArgs(defaultFrequency), 20, 20000, double.NaN, double.NaN, false)
        {
            this.owner = owner;
            // Converts the 1-based function index to the owner's 0-based band index, as above.
            this.bandIndex = index - 1;

            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.DisplayAsFreq, StandardLegends.EQFreqLegends, this, false, ScaleType.Logarithmic, double.NaN, double.NaN, sensitivity),
                         new FactorRealSnapshotStorageGenericStorage(this, owner.AutoSection, null),
                         new FactorRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            owner.ChangeSolution(bandIndex);
        }
    }
}

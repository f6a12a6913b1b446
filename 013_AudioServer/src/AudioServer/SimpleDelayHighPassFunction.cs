/*
 * Holds the high pass frequency of a SimpleDelayBlock, with a default of 20, and passes every
 * change to the block's UpdateHighPass. A static constructor registers one shared upgrader under
 * two stored names and two regularities. Snapshots from before version 22 that stored exactly
 * 200.0 therefore load as 20.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
    /// <summary>
    /// GenericFunction for controlling the highpass parameter in a SimpleDelayBlock.
    /// </summary>
    internal class SimpleDelayHighPassFunction :
        RealGenericFunction
    {
        public const double DefaultFrequency = 20;
        static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(DefaultFrequency);

        private readonly SimpleDelayBlock simpleDelayBlock;

        /// <summary>
        /// This runs once, before the first instance is created or any non-const static member is
        /// used. Reading DefaultFrequency alone does not trigger it, because consts are compiled
        /// into their callers. A single upgrader serves all four registrations since its fields are
        /// readonly and set only once. For example, a value of 200.0 saved at automation version 21
        /// becomes 20, one saved at 22 keeps 200.0, and 150.0 is left alone at any version.
        /// </summary>
        static SimpleDelayHighPassFunction()
        {
            RealValueSnapshotUpgrader upgrader = new RealValueSnapshotUpgrader(200.0,
                DefaultFrequency, 22);
            SnapshotStorageGenericStorage.RegisterUpgrader(upgrader,
                "SimpleDelayHighPass",
                AssignerRegularity.PerRackObject);
            SnapshotStorageGenericStorage.RegisterUpgrader(upgrader,
                "SimpleDelayHighPass",
                AssignerRegularity.PerDspRackObject);
            SnapshotStorageGenericStorage.RegisterUpgrader(upgrader,
                "ShortSimpleDelayHighPass",
                AssignerRegularity.PerRackObject);
            SnapshotStorageGenericStorage.RegisterUpgrader(upgrader,
                "ShortSimpleDelayHighPass",
                AssignerRegularity.PerDspRackObject);
        }

        /// <summary>
        /// The default of 20 makes UpdateHighPass write a coefficient of exactly 0.0.
        /// </summary>
        public SimpleDelayHighPassFunction(string name,
                                int number,
                                AssignerRegularity regularity,
                                int subIndex,
                                SimpleDelayBlock block)
            : base(defaultValue, DefaultFrequency, 5000.0, 21, Double.NaN, false)
        {
            simpleDelayBlock = block;

            // add functions

            SetFunctions(new KnobGenericAssignerFunction(name,
                                                        regularity,
                                                        number,
                                                        subIndex,
                                                        DisplayAs.DisplayAsFreq,
                                                        StandardLegends.HpfFreqLegends,
                                                        this,
                                                        false,
                                                        ScaleType.Logarithmic,
                                                        Double.NaN,
                                                        Double.NaN,
                                                        0.4,
                                                        DisplayUnits.DisplayUnitsUnknown),
                         new FactorRealSnapshotStorageGenericStorage(this, block.AutoSection),
                         new FactorRelativeMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Delegates to the block, which reads CurrentRealValue itself.
        /// </summary>
        protected override void UpdateHardware()
        {
            simpleDelayBlock.UpdateHighPass();
        }
    }
}

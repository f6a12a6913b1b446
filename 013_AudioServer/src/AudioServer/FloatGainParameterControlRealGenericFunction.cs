using System.Linq;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// A gain function of an input source control section (ProcessDesigner's gain and compensation
    /// point functions, written from its calls): it holds the section's pad status, can ask its
    /// master/slave grouping to null out its masters' changes (a slave kept where it is while only
    /// the master moves by the pad), and as a master takes the range that all its slaves' gains share.
    /// The derived class sets its assigner function, storage and grouping.
    /// </summary>
    internal abstract class FloatGainParameterControlRealGenericFunction : RealGenericFunction, ICanRequestAutoNullAsSlave
    {
        protected FloatGainParameterControlRealGenericFunction(RealValueEventArgs initValue, double minimum, double maximum)
            : base(initValue, minimum, maximum)
        {
        }

        /// <summary>
        /// The section whose pad amount and pad state the gain is read against.
        /// </summary>
        public IProvidesPadStatus PadStatusProvider { get; set; }

        /// <summary>
        /// While set, the grouping nulls out this slave's share of its masters' changes.
        /// </summary>
        public bool AutoNullToCancelMasterChanges { get; set; }

        /// <summary>
        /// Narrows this master's grouped range to the range its slaves' gains share: the highest of
        /// their minimums to the lowest of their maximums. Without gain slaves, or with ranges that
        /// do not overlap, the range stays as it is.
        /// </summary>
        public void RefreshGroupedMinMaxFromSlaveGainRanges()
        {
            MasterSlaveGenericGrouping grouping = GenericGrouping as MasterSlaveGenericGrouping;
            if (grouping == null)
            {
                return;
            }

            FloatGainParameterControlRealGenericFunction[] slaves = grouping.GetSlaveFunctions()
                .OfType<FloatGainParameterControlRealGenericFunction>().ToArray();
            if (slaves.Length == 0)
            {
                return;
            }

            double min = slaves.Max(slave => slave.GroupedMin);
            double max = slaves.Min(slave => slave.GroupedMax);
            if (min <= max)
            {
                SetGroupedMinMax(min, max);
            }
        }
    }
}

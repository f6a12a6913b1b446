#region Using Directives
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
#endregion

namespace AudioServer
{
    /// <summary>
    /// A <see cref="EnumGenericFunction{T}" /> object that sets the gain
    /// range of a graphic equaliser.
    /// </summary>
    internal class BookmarkTree : EnumGenericFunction<GraphicEQGainRange>
    {
        #region Private Data
        /// <summary>
        /// A new graphic EQ starts with the 6 dB range.
        /// </summary>
        private const GraphicEQGainRange DefaultRange = GraphicEQGainRange.Range6dB;

        private static readonly EnumValueEventArgs<GraphicEQGainRange> DefaultValue =
            new EnumValueEventArgs<GraphicEQGainRange>(DefaultRange);

        private static readonly string[] Legends = { "GRng", "GainRnge", "Gain Range" };
        private readonly ProcessOptions m_Options;
        #endregion

        #region Construction
        /// <summary>
        /// Initialises a new instance of the <see cref="BookmarkTree" /> class.
        /// </summary>
        /// <param name="name">
        /// The name of the function.
        /// </param>
        /// <param name="sortOrder">
        /// The owning <see cref="AssignerRegularity" />.
        /// </param>
        /// <param name="timelineIndex">
        /// The index passed to the assigner function.
        /// </param>
        /// <param name="position">
        /// The position passed to the assigner function.
        /// </param>
        /// <param name="options">
        /// The data to base to configuration and serialisation on.
        /// </param>
        public BookmarkTree(string name, AssignerRegularity sortOrder, int timelineIndex, int position,
            ProcessOptions options) : base(DefaultValue, null, false)
        {
            m_Options = options;
            SetFunctions(
                new EnumGenericAssignerFunction<GraphicEQGainRange>(name, sortOrder, timelineIndex, position,
                    Legends, this, DisplayAs.Selector),
                new SnapshotStorageGenericStorage(this, options.AutoSection, null), 
                new LinkToMasterSlaveGenericGrouping(this));
        }
        #endregion

        #region Overrides
        #region Hardware Control Method Overrides

        protected override void UpdateHardware()
        {
            TeltanexFactory.queryHeader.TraceEvent(TraceEventType.Verbose, 0,
                "GraphicEQGainRangeFunction: Update Hardware called with value {0}", CurrentEnumValue.EnumValue);
            // The hardware update goes through the shared options instead of writing directly, so
            // that object applies the range change.
            m_Options.DeployPage();
        }

        #endregion
        #endregion
    }
}

#region Using

using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

#endregion

namespace AudioServer
{
    /// <summary>
    /// Implements a legal level monitoring override switch
    /// </summary>
    internal class ConfigConverter : BoolGenericFunction
    {
        private readonly int _externalSumIndex;
        private readonly BitmapInfo _mainMonitorSection;
        private static readonly FormattedLegendCache _lineFormattedLegendCaches = new FormattedLegendCache(new[] { "{0}SUM", "EXT{0} SUM" });

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigConverter"/> class.
        /// </summary>
        /// <param name="fullName">The full name.</param>
        /// <param name="regularity">The regularity.</param>
        /// <param name="functionAssignerId">The function assigner id.</param>
        /// <param name="componentId">The mix engine index.</param>
        /// <param name="mainMonitorSection">Which main monitor set is this controlling.</param>
        public ConfigConverter(string fullName, AssignerRegularity regularity, int functionAssignerId, int componentId, BitmapInfo mainMonitorSection)
            : base(BoolValueEventArgs.False, false)
        {
            // Unlike the one-based legend in FunctionStream, this index and the legend number are
            // both the raw component id, so component 0 shows as "0SUM".
            _externalSumIndex = componentId;

            _mainMonitorSection = mainMonitorSection;
            SetFunctions(new SwitchGenericAssignerFunction(fullName, regularity, functionAssignerId, componentId, _lineFormattedLegendCaches.GetLegends(componentId), this),
                         new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Monitoring),
                         new NoGenericGrouping(this));
        }

        /// <summary>
        /// Updates the hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            // The same external sum index that labels the switch selects which sum is toggled.
            _mainMonitorSection.ToggleDialog(_externalSumIndex);
        }
    }
}

#region Using

using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

#endregion

namespace AudioServer
{
    /// <summary>
    /// Implements main monitor delay
    /// </summary>
    internal class ConditionLayout : RealGenericFunction
    {
        private static readonly RealValueEventArgs _valueEventArgs = new RealValueEventArgs(0);
        private static readonly FormattedLegendCache _lineFormattedLegendCaches = new FormattedLegendCache(new[] { "{0}", "Main Delay {0}" });
        private const string UnknownConsole = "-";
        private readonly BitmapInfo _mainMonitorSection;
        private readonly int _calEnableIndex;
        private readonly int _monitorSectionIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConditionLayout"/> class.
        /// </summary>
        /// <param name="fullName">The full name.</param>
        /// <param name="regularity">The regularity.</param>
        /// <param name="functionAssignerId">The function assignee id.</param>
        /// <param name="componentId">The mix engine index.</param>
        /// <param name="mainMonitorSection">The main monitor.</param>
        /// <param name="calEnableIndex">Index of the cal enable.</param>
        public ConditionLayout(string fullName, AssignerRegularity regularity, int functionAssignerId, int componentId, BitmapInfo mainMonitorSection, int calEnableIndex)
            : base(_valueEventArgs, -10, 10, double.NaN, double.NaN, false)
        {
            _mainMonitorSection = mainMonitorSection;
            // As in ControlSite, componentId becomes the cal enable index and calEnableIndex
            // becomes the monitor section index.
            _calEnableIndex = componentId;
            _monitorSectionIndex = calEnableIndex;
            SetFunctions(new KnobGenericAssignerFunction(fullName, regularity, functionAssignerId, componentId, DisplayAs.DisplayAsDelay, _lineFormattedLegendCaches.GetLegends(UnknownConsole), this),
                         new ConsoleStorageGenericStorage(this),
                         new NoGenericGrouping(this));
        }

        public void UnregisterPackage(string v)
        {
            // A null name puts the "-" placeholder back.
            GenericAssignerFunction.ReplaceLegends(_lineFormattedLegendCaches.GetLegends(v ?? UnknownConsole), true);
        }

        /// <summary>
        /// Updates the hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            _mainMonitorSection.DetachDisk(_monitorSectionIndex, _calEnableIndex);
        }
    }
}

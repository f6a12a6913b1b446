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
    internal class ControlSite : BoolGenericFunction
    {
        private const string UnknownConsole = "-";
        private static readonly BoolValueEventArgs _valueEventArgs = BoolValueEventArgs.False;
        private static readonly FormattedLegendCache _lineFormattedLegendCaches = new FormattedLegendCache(new[] { "{0}", "Cal Enable Main {0}" });
        private readonly BitmapInfo _mainMonitorSection;
        private readonly int _calEnableIndex;
        private readonly int _monitorSectionIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlSite"/> class.
        /// </summary>
        /// <param name="fullName">The full name.</param>
        /// <param name="regularity">The regularity.</param>
        /// <param name="functionAssignerId">The function assignee id.</param>
        /// <param name="componentId">The mix engine index.</param>
        /// <param name="mainMonitorSection">The main monitor.</param>
        /// <param name="calEnableIndex">Index of the cal enable.</param>
        public ControlSite(string fullName, AssignerRegularity regularity, int functionAssignerId, int componentId, BitmapInfo mainMonitorSection, int calEnableIndex)
            : base(_valueEventArgs, false)
        {
            _mainMonitorSection = mainMonitorSection;
            // The constructor arguments are crossed: componentId becomes the cal enable index and
            // calEnableIndex becomes the monitor section index.
            _calEnableIndex = componentId;
            _monitorSectionIndex = calEnableIndex;
            // The legend shows "-" until a console name arrives through UnregisterPackage.
            SetFunctions(new SwitchGenericAssignerFunction(fullName, regularity, functionAssignerId, componentId, _lineFormattedLegendCaches.GetLegends(UnknownConsole), this),
                         new NoGenericStorage(this),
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
            // Arguments go as monitor section first, then cal enable index.
            _mainMonitorSection.FreeProject(_monitorSectionIndex, _calEnableIndex);
        }
    }
}

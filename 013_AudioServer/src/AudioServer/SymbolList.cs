#region Using

using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

#endregion

namespace AudioServer
{
    /// <summary>
    /// Implements main monitor dim level
    /// </summary>
    internal class SymbolList : RealGenericFunction
    {
        private static readonly RealValueEventArgs _valueEventArgs = new RealValueEventArgs(0);
        private static readonly string[] _legendFormats = { "Dim", "Dim Level" };
        private readonly BitmapInfo _mainMonitorSection;

        /// <summary>
        /// Initializes a new instance of the <see cref="SymbolList"/> class.
        /// </summary>
        /// <param name="fullName">The full name.</param>
        /// <param name="regularity">The regularity.</param>
        /// <param name="functionAssignerId">The function assignee id.</param>
        /// <param name="componentId">The mix engine index.</param>
        /// <param name="mainMonitorSection">The main monitor.</param>
        public SymbolList(string fullName, AssignerRegularity regularity, int functionAssignerId, int componentId, BitmapInfo mainMonitorSection)
            : base(_valueEventArgs, -40, 0, double.NaN, double.NaN, false)
        {
            _mainMonitorSection = mainMonitorSection;
            SetFunctions(new KnobGenericAssignerFunction(fullName, regularity, functionAssignerId, componentId, DisplayAs.DisplayAsGain, _legendFormats, this),
                         new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Monitoring),
                         new NoGenericGrouping(this));
        }

        /// <summary>
        /// Updates the hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            // The level is not passed; the monitor section reads it when it updates.
            _mainMonitorSection.BuildVector();
        }
    }
}

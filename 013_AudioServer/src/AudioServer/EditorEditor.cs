#region Using

using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

#endregion

namespace AudioServer
{
    /// <summary>
    /// Implements a tally output for the mix engine cut switch
    /// </summary>
    internal class EditorEditor : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs _valueEventArgs = BoolValueEventArgs.False;
        private static readonly string[] _legendFormats = { "Cut", "Cut State" };
        private readonly BitmapInfo _mainMonitorSection;

        /// <summary>
        /// Initializes a new instance of the <see cref="EditorEditor"/> class.
        /// </summary>
        /// <param name="fullName">The full name.</param>
        /// <param name="regularity">The regularity.</param>
        /// <param name="functionAssignerId">The function assigner id.</param>
        /// <param name="componentId">The mix engine index.</param>
        /// <param name="mainMonitorSection">Which main mon set is this function controlling.</param>
        public EditorEditor(string fullName, AssignerRegularity regularity, int functionAssignerId, int componentId, BitmapInfo mainMonitorSection)
            : base(_valueEventArgs, false)
        {
            _mainMonitorSection = mainMonitorSection;
            // Nothing is stored, so the cut state is not saved with the showfile.
            SetFunctions(new SwitchGenericAssignerFunction(fullName, regularity, functionAssignerId, componentId, _legendFormats, this),
                         new NoGenericStorage(this),
                         new NoGenericGrouping(this));
        }

        /// <summary>
        /// Updates the hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            // The cut state is not passed; the monitor section reads it when it updates.
            _mainMonitorSection.CleanEmulator();
        }
    }
}

#region Using

using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

#endregion

namespace AudioServer
{
    /// <summary>
    /// Implements a legal level monitoring override switch
    /// </summary>
    internal class Database : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs _valueEventArgs = BoolValueEventArgs.False;
        /// <summary>
        /// The switch itself is labelled for Main 2; the Main 1 legends go to the invert switch.
        /// </summary>
        private static readonly string[] _legendFormats = { "M2", "Main 2", "Main Mon 2" };
        private static readonly string[] _legendFormats2 = { "M1", "Main 1", "Main Mon 1" };
        private readonly BitmapInfo _monitorSection;

        /// <summary>
        /// Initializes a new instance of the <see cref="Database"/> class.
        /// </summary>
        /// <param name="fullName">The full name.</param>
        /// <param name="regularity">The regularity.</param>
        /// <param name="functionAssignerId">The function assignee id.</param>
        /// <param name="componentId">The mix engine index.</param>
        /// <param name="monitorSection">The main monitor set.</param>
        public Database(string fullName, AssignerRegularity regularity, int functionAssignerId, int componentId, BitmapInfo monitorSection)
            : base(_valueEventArgs, false)
        {
            _monitorSection = monitorSection;
            // Nothing is stored, so the selection is not saved with the showfile.
            SetFunctions(new SwitchGenericAssignerFunction(fullName, regularity, functionAssignerId, componentId, _legendFormats, this),
                         new NoGenericStorage(this),
                         new NoGenericGrouping(this));
            // The invert switch shares this function's id and adds ".Invert" to its name.
            var invertSwitch = new InvertSwitch(GenericAssignerFunction.Id, GenericAssignerFunction.Name + ".Invert", _legendFormats2, false);
        }

        /// <summary>
        /// Updates the hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            _monitorSection.DisposeTextFile();
        }
    }
}

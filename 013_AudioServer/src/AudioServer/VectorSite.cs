using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Application function that turns automation of the ProdAuto
    /// system on and off.  This acts as a switch whose state is
    /// stored in the showfile.
    /// </summary>
    class VectorSite : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs DefaultValue = new BoolValueEventArgs(false);

        private static readonly string[] Legends = new string[] { "Enbl", "Automation Control Enabled" };

        public VectorSite(string name, PRIRORA.NetworkTypes.AssignerRegularity regularity, int index, int subIndex)
            : base(DefaultValue, false)
        {
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, index, subIndex, Legends, this),
                         new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.ProdAutoSystem),
                         new NoGenericGrouping(this));
        }

        /// <summary>
        /// The switch has no hardware of its own; the state is read from elsewhere.
        /// </summary>
        protected override void UpdateHardware() { }
    }
}

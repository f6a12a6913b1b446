/*
 * Provides a single on/off switch labelled "Tube" that defaults to off, is saved in snapshots and
 * follows master/slave grouping. When its hardware needs updating, it calls the owner's
 * ShowTeltanex, leaving all DSP work to the owner.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
    /// <summary>
    /// Override of BoolGenericFunction that forwards hardware updates to its owner
    /// </summary>
    internal class ImageStack : BoolGenericFunction
    {
        /// <summary>
        /// Assigned once in the constructor and called on every hardware update.
        /// </summary>
        private readonly FormType owner;
        
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;
        private static readonly string[] legends = new string[] { "Tube" };
                
        public ImageStack(string functionName, AssignerRegularity regularity, int index, int subIndex, FormType ownerFunction)
            : base(defaultValue, false)
        {
            SetFunctions(
                new SwitchGenericAssignerFunction(functionName, regularity, index, subIndex, legends, this),
                new SnapshotStorageGenericStorage(this, ownerFunction.AutoSection),
                new BoolRelativeMasterSlaveGenericGrouping(this)
                );

            owner = ownerFunction;
        }

        protected override void UpdateHardware()
        {
            owner.ShowTeltanex();
        }
    }
}

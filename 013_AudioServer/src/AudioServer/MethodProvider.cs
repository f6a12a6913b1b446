/*
 * Exposes an on/off switch, off by default, with its own legends. It is stored in snapshots and
 * linked to a master when grouped. Each hardware update calls CheckCommand on the owning
 * FormCollection without passing the value.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    // ReSharper disable once InconsistentNaming
    internal class MethodProvider : BoolGenericFunction
    {
        private readonly FormCollection dynamicsBlock;
        /// <summary>
        /// One shared default instance, so every instance of this switch starts off.
        /// </summary>
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;

        public MethodProvider(string functionName, AssignerRegularity regularity, int regular, int number, FormCollection block)
            : base(DefaultValue, false)
        {
            SetFunctions(
                new SwitchGenericAssignerFunction(functionName, regularity, regular, number,
                    StandardLegends.DynPeakModeLegends, this),
                new SnapshotStorageGenericStorage(this, block.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
            dynamicsBlock = block;
        }

        protected override void UpdateHardware()
        {
            dynamicsBlock.CheckCommand();
        }
    }
}

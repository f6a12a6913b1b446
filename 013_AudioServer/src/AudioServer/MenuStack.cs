/*
 * Defines a switch with two legends whose default is true. It registers a switch assigner, plain
 * snapshot storage in the owner's AutoSection, and link-style master/slave grouping, and it does
 * not keep the owner.
 */
namespace AudioServer
{
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    internal class MenuStack : BoolGenericFunction
    {
        public MenuStack(string name, AssignerRegularity regularity, int stripIndex, int controlIndex, StoreLoader owner)
            : base(defaultValue, false)
        {
            this.SetFunctions(
                new SwitchGenericAssignerFunction(
                    name,
                    regularity,
                    stripIndex,
                    controlIndex,
                    legends,
                    this),
                new SnapshotStorageGenericStorage(
                    this,
                    owner.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        private static readonly string[] legends =
        {
            "Max",
            "Show Max",
        };

        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.True;

        /// <summary>
        /// The body is empty, so this switch drives no owner call.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }
}

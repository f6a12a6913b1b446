/*
 * Defines a switch with one legend that starts false. It registers a switch assigner, plain
 * snapshot storage in the owner's AutoSection, and link-style master/slave grouping, and it does
 * not keep the owner after construction.
 */
namespace AudioServer
{
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    internal class IconEventArgs : BoolGenericFunction
    {
        public IconEventArgs(string name, AssignerRegularity regularity, int stripIndex, int controlIndex, StoreLoader owner)
            : base(BoolValueEventArgs.False, false)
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

        private static readonly string[] legends = new[]
        {
            "Wipe",
        };

        /// <summary>
        /// The body is empty, so changes to this switch cause no call from this class.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }
}

/*
 * Defines a percentage knob whose default of 50 sits on a 0 to 100 range. SetFunctions wires it to
 * a knob assigner with its own two legends, offset snapshot storage in the owner's AutoSection,
 * and link-style master/slave grouping. The owner is read only during construction and is not
 * kept.
 */
namespace AudioServer
{
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    internal class AssistantInvoker : RealGenericFunction
    {
        public AssistantInvoker(string name, AssignerRegularity regularity, int stripIndex, int controlIndex, StoreLoader owner)
            : base(defaultValue, 0.0, 100.0, double.NaN, double.NaN, false)
        {
            this.SetFunctions(
                new KnobGenericAssignerFunction(
                    name,
                    regularity,
                    stripIndex,
                    controlIndex,
                    DisplayAs.DisplayAsPercent,
                    legends,
                    this),
                new OffsetRealSnapshotStorageGenericStorage(
                    this,
                    owner.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        private static readonly string[] legends =
        {
            "Time",
            "User Time",
        };

        private static readonly RealValueEventArgs defaultValue =
            new RealValueEventArgs(50.0);

        /// <summary>
        /// The body is empty, so a hardware update makes no owner call from this class.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }
}

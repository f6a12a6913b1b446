/*
 * Defines a real-valued ducker gain control whose base receives an initial value of 0.0 together
 * with -42.0 and 12.0. The constructor wires three collaborators in one SetFunctions call: a
 * linear knob assigner that shows the value as gain under the "DkGn"/"Duck Gain" legends,
 * offset-based snapshot storage kept in the parent's AutoSection, and offset-relative master/slave
 * grouping. Hardware updates are forwarded to the parent's DisconnectDockingPane.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class DuckingDepthFunction : RealGenericFunction
    {
        private static readonly string[] Paths = { "DkGn", "Duck Gain" };
        private static readonly RealValueEventArgs InitialValue = new RealValueEventArgs(0.0);

        private readonly ToolbarDictionary _parent;

        public DuckingDepthFunction(string nameToken, AssignerRegularity regularity, 
            int regular, int instance, ToolbarDictionary parent)
            : base(InitialValue, -42.0, 12.0)
        {
            // Must be assigned before SetFunctions, because the storage argument is built from
            // _parent.AutoSection.
            _parent = parent;

            SetFunctions(
                new KnobGenericAssignerFunction(nameToken,
                regularity, 
                regular,
                instance,
                DisplayAs.DisplayAsGain,
                Paths,
                this,
                false,
                ScaleType.Linear,
                double.NaN,
                double.NaN,
                1.0,
                DisplayUnits.DisplayUnitsUnknown,
                KnobGenericAssignerFunction.LinkBehaviour.Offset,
                false,
                false,
                1.0),
                new OffsetRealSnapshotStorageGenericStorage(this, _parent.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            _parent.DisconnectDockingPane();
        }
    }
}

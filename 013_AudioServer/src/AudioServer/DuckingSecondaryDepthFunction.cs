/*
 * Defines a secondary ducking depth as a real-valued control, shown as gain under "Dpth"/"Depth",
 * whose base receives -6.0 to start, followed by -42.0 and 0.0. It uses a linear knob, offset
 * snapshot storage in the parent's AutoSection and offset-relative grouping, in the same layout as
 * the ducker gain control. Hardware updates go to the parent's ConnectComponent.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class DuckingSecondaryDepthFunction : RealGenericFunction
    {
        private static readonly string[] Paths = { "Dpth", "Depth" };
        private readonly ToolbarDictionary _parent;

        public DuckingSecondaryDepthFunction(string nameToken, AssignerRegularity regularity,
            int regular, int instance, ToolbarDictionary parent)
            : base(InitialValue, -42.0, 0.0)
        {
            _parent = parent;
            SetFunctions(
                new KnobGenericAssignerFunction(
                    nameToken,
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

        /// <summary>
        /// Although it is declared after the constructor, this field is still set before the
        /// constructor runs: static initializers complete before any instance is built, so the base
        /// gets -6.0 and not null.
        /// </summary>
        private static readonly RealValueEventArgs InitialValue = new RealValueEventArgs(-6.0);

        protected override void UpdateHardware()
        {
            _parent.ConnectComponent();
        }
    }
}

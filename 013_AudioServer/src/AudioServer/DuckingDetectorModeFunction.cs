/*
 * Defines the ducker's detector mode as an enum-valued control over
 * PrimarySourceExpanderDetectorMode that starts at Peak. The constructor registers an enum
 * assigner under the "Mode"/"Detector Mode" legends, plain snapshot storage in the parent's
 * AutoSection and link-to master/slave grouping. Hardware updates go to the parent's ViewLine.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class DuckingDetectorModeFunction : EnumGenericFunction<PrimarySourceExpanderDetectorMode>
    {
        private static readonly string[] Paths = { "Mode", "Detector Mode" };

        /// <summary>
        /// This field is public, static and shared by every instance; it is the Peak starting value
        /// handed to the base.
        /// </summary>
        public static readonly EnumValueEventArgs<PrimarySourceExpanderDetectorMode> optionsToken =
            EnumValueEventArgs<PrimarySourceExpanderDetectorMode>.GetEnumValueEventArgs(PrimarySourceExpanderDetectorMode.Peak);

        private readonly ToolbarDictionary _parent;

        public DuckingDetectorModeFunction(string nameToken, AssignerRegularity regularity,
            int regular, int instance, ToolbarDictionary parent)
            : base(optionsToken)
        {
            _parent = parent;
            SetFunctions(
                new EnumGenericAssignerFunction<PrimarySourceExpanderDetectorMode>(
                    nameToken,
                    regularity, 
                    regular,
                    instance,
                    Paths,
                    this),
                new SnapshotStorageGenericStorage(this, _parent.AutoSection), 
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            _parent.ViewLine();
        }
    }
}

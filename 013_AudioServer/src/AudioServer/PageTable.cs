using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;


namespace AudioServer
{
    /// <summary>
    /// A class that encapsulates generic assigner functions with real (float) generic values.
    /// The function adds framework and rendering to the generic assigner
    /// such that the generic value has physical significance.
    /// 
    /// This generic function is a generic harness for manipulating real values.
    /// </summary>
    class PageTable : RealGenericFunction
    {
        private readonly ProjectQueue project;

        /// <summary>
        /// The shared default of 500 lies inside the 100 to 1000 range passed to the base, so a new
        /// knob starts within its limits.
        /// </summary>
        static readonly RealValueEventArgs defaultRelease = new RealValueEventArgs(500);

        /// <summary>
        /// Create a knob assigner function for a meter release value
        /// </summary>
        /// <param name="name">The name of the assigner</param>
        /// <param name="regularity">The regularity of the assigner</param>
        /// <param name="index">The assigner index</param>
        /// <param name="subIndex">The assigner sub-index</param>
        /// <param name="projectQueue">The project, which also gives the snapshot section</param>
        public PageTable(string name, AssignerRegularity regularity, int index, int subIndex, ProjectQueue projectQueue)
            : base(defaultRelease, 100, 1000)
        {
            // The project is kept as a field, though only its AutoSection is used during
            // construction.
            project = projectQueue;

            // Unlike the enumerated settings functions, this knob links to a master through its
            // grouping.
            SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, index, subIndex, (DisplayAs)14, StandardLegends.MeterReleaseLegends, this),
                new SnapshotStorageGenericStorage(this, projectQueue.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// No hardware is updated by this function.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }
}

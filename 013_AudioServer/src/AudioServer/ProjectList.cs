/*
 * Exposes a StereoMonitoringLegChoice setting that starts at StereoPan, is assigned through a
 * labelled assigner, is stored in the showfile, is not grouped, and pushes changes to the hardware
 * through the injected vector.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    class ProjectList : EnumGenericFunction<StereoMonitoringLegChoice>
    {
        /// <summary>
        /// Shared by all instances and passed to the base constructor as the starting value.
        /// </summary>
        private readonly static EnumValueEventArgs<StereoMonitoringLegChoice> defaultValue = new EnumValueEventArgs<StereoMonitoringLegChoice>(StereoMonitoringLegChoice.StereoPan);
        private readonly static string[] labels = new string[] { "MTo", "Mono To" };
        private readonly VectorType vector;

        public ProjectList(string name, AssignerRegularity regularity, int firstIndex, int secondIndex, VectorType vector) :
            base(defaultValue, null, false)
        {
            this.vector = vector;
            // Each helper receives this instance, so the assigner, storage and grouping all act on
            // the same value.
            SetFunctions(new EnumGenericAssignerFunction<StereoMonitoringLegChoice>(name, regularity, firstIndex, secondIndex, labels, this, DisplayAs.StereoMonitoringLegChoice), new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.ShowfileTentativePeakMeterFunction), new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            // The hardware update only delegates to the vector supplied at construction.
            vector.PrintFunction();
        }
    }
}

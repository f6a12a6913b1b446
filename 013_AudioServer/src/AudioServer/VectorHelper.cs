/*
 * Destination in the Calibrate format category that routes an input through the shared VectorType.
 */
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.DspIO;

namespace AudioServer
{
    /// <summary>
    /// Calibrate destination.
    /// </summary>
    class VectorHelper : Database
    {
        private readonly VectorType parentManager;

        public VectorHelper(VectorType queryHeader)
            : base(MonitorSectionFormatCategory.Calibrate)
        {
            this.parentManager = queryHeader;
        }

        /// <summary>
        /// Only inputSlot is passed on to DeleteFunction; the leg argument is not used.
        /// </summary>
        public override bool MakeInputRoute(int inputSlot, int leg = 0)
        {
            return this.parentManager.DeleteFunction(inputSlot);
        }

        public override string RouteName
        {
            get { return "Calibrate"; }
        }
    }
}

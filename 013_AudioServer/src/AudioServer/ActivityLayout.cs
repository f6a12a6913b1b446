/*
 * Monitor-section destination in the Alt format category that routes an input by handing it to the
 * shared VectorType.
 */
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.DspIO;

namespace AudioServer
{
    /// <summary>
    /// Alt stereo return destination.
    /// </summary>
    class ActivityLayout : Database
    {
        private readonly VectorType parentManager;

        public ActivityLayout(VectorType queryHeader)
            : base(MonitorSectionFormatCategory.Alt)
        {
            this.parentManager = queryHeader;
        }

        /// <summary>
        /// Passes leg first and input slot second to SavePane, and returns its result as the
        /// routing outcome.
        /// </summary>
        public override bool MakeInputRoute(int inputSlot, int leg = 0)
        {
            return this.parentManager.SavePane(leg, inputSlot);
        }

        public override string RouteName
        {
            get { return "Alt Stereo Return"; }
        }
    }
}

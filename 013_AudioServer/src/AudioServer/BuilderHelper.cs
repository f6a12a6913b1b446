/*
 * Main-category source whose DSP output slot comes from the shared VectorType.
 */
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.DspIO;

namespace AudioServer
{
    /// <summary>
    /// Insert A source.
    /// </summary>
    class BuilderHelper : EmulatorHelper
    {
        private readonly VectorType parentManager;

        public BuilderHelper(VectorType queryHeader)
            : base(MonitorSectionFormatCategory.Main)
        {
            this.parentManager = queryHeader;
        }

        /// <summary>
        /// BuildPath fills outputSlot for the requested leg, and its return value is passed
        /// straight back to the caller.
        /// </summary>
        public override bool GetDspOutputSlot(out int outputSlot, int leg)
        {
            return this.parentManager.BuildPath(out outputSlot, leg);
        }

        /// <summary>
        /// The name of this spigot.
        /// </summary>
        public override string RouteName
        {
            get
            {
                return "Insert A";
            }
        }
    }
}

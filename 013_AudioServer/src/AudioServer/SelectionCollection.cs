/*
 * Main-category source whose DSP output slot comes from the shared VectorType. It shares its name
 * with the Insert B destination, which routes inputs instead.
 */
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.DspIO;

namespace AudioServer
{
    /// <summary>
    /// Insert B source.
    /// </summary>
    class SelectionCollection : EmulatorHelper
    {
        private readonly VectorType parentManager;

        public SelectionCollection(VectorType queryHeader)
            : base(MonitorSectionFormatCategory.Main)
        {
            this.parentManager = queryHeader;
        }

        /// <summary>
        /// ViewQueue fills outputSlot for the requested leg, and its result is returned unchanged.
        /// </summary>
        public override bool GetDspOutputSlot(out int outputSlot, int leg)
        {
            return this.parentManager.ViewQueue(out outputSlot, leg);
        }

        /// <summary>
        /// The name of this spigot.
        /// </summary>
        public override string RouteName
        {
            get
            {
                return "Insert B";
            }
        }
    }
}

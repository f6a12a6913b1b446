/*
 * Source in the Pfl format category whose DSP output slot comes from the shared VectorType.
 */
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.DspIO;

namespace AudioServer
{
    /// <summary>
    /// PFL source.
    /// </summary>
    class StubSet : EmulatorHelper
    {
        private readonly VectorType parentManager;

        public StubSet(VectorType queryHeader)
            : base(MonitorSectionFormatCategory.Pfl)
        {
            this.parentManager = queryHeader;
        }

        /// <summary>
        /// AddDeployment fills outputSlot for the requested leg, and its result is returned
        /// unchanged.
        /// </summary>
        public override bool GetDspOutputSlot(out int outputSlot, int leg)
        {
            return this.parentManager.AddDeployment(out outputSlot, leg);
        }

        /// <summary>
        /// This assignable spigot's name.
        /// </summary>
        public override string RouteName
        {
            get
            {
                return "PFL";
            }
        }
    }
}

/*
 * Alt-category source for main section 1 or 2, named "Alt 1" or "Alt 2", whose output slot is read
 * from the shared VectorType by section number and leg. The constructor subscribes to that
 * section's slot-change event. Each event is handed straight to the base class's DeleteAssistant
 * on the raising thread.
 */
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.DspIO;

namespace AudioServer
{
    /// <summary>
    /// Alt output source of the given section.
    /// </summary>
    class ServerLayout : EmulatorHelper
    {
        private readonly VectorType parentManager;
        private readonly int urlHandle;
        private readonly string uriHandle;

        public ServerLayout(int queryHeader, VectorType currentKeywords)
            : base(MonitorSectionFormatCategory.Alt)
        {
            this.uriHandle = "Alt " + queryHeader;
            this.urlHandle = queryHeader;
            this.parentManager = currentKeywords;

            // Section numbers other than 1 and 2 only assert, and the source is then subscribed to
            // neither event.
            switch (queryHeader)
            {
                case 1:
                    currentKeywords.keywordsMapAndcurrentKeywords += DriveQueue;
                    break;
                case 2:
                    currentKeywords.nextOptionsAndcurrentKeywords += DriveQueue;
                    break;
                default:
                    PRIRORA.UtilsLib.PriroraAssert.Assert(false, "MonitorSectionMainOutputSource given invalid main section number " + queryHeader);
                    break;
            }
        }

        public override bool GetDspOutputSlot(out int outputSlot, int leg)
        {
            return this.parentManager.EditOutline(
                this.urlHandle,
                out outputSlot,
                leg);
        }

        /// <summary>
        /// The name of this spigot.
        /// </summary>
        public override string RouteName
        {
            get
            {
                return uriHandle;
            }
        }

        /// <summary>
        /// Unlike the external-input sources, handles the event synchronously, with no task chain
        /// and no exception tracing.
        /// </summary>
        private void DriveQueue(object queryHeader, DspSlotEventArgs currentKeywords)
        {
            DeleteAssistant(currentKeywords);
        }
    }
}

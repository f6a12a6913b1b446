/*
 * A PFL-category DSP source whose output slot for a given leg is looked up by the shared
 * BitmapInfo, which fills the out value and reports success.
 */
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.DualDomainRouting;

namespace AudioServer
{
    class ConnectionSerializer : QueueSerializer
    {
        public ConnectionSerializer(BitmapInfo queue)
            : base(MonitorSectionFormatCategory.Pfl)
        {
            _queue = queue;
        }

        public override bool GetDspOutputSlot(out int outputSlot, int leg)
        {
            return _queue.RebuildPath(out outputSlot, leg);
        }

        public override string RouteName
        {
            get { return "PFL"; }
        }

        private readonly BitmapInfo _queue;
    }
}

/*
 * Ties the Main monitor section category, named Primary, to a shared BitmapInfo that routes each
 * input slot and leg and reports success.
 */
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.DualDomainRouting;

namespace AudioServer
{
    class ConfigProvider : ConditionTree
    {
        public ConfigProvider(BitmapInfo queue)
            : base(MonitorSectionFormatCategory.Main)
        {
            _queue = queue;
        }

        public override bool MakeInputRoute(int inputSlot, int leg = 0)
        {
            // The leg is passed before the slot.
            return _queue.BatchBuildIcon(leg, inputSlot);
        }

        public override string RouteName
        {
            get { return "Primary"; }
        }

        private readonly BitmapInfo _queue;
    }
}

/*
 * Ties the PFL monitor section category to a shared BitmapInfo, which routes each input slot and
 * leg and reports whether it worked.
 */
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.DualDomainRouting;

namespace AudioServer
{
    class ConditionContext : ConditionTree
    {
        public ConditionContext(BitmapInfo queue)
            : base(MonitorSectionFormatCategory.Pfl)
        {
            _queue = queue;
        }

        public override bool MakeInputRoute(int inputSlot, int leg = 0)
        {
            // The leg is passed first here, then the slot.
            return _queue.DisposeDevice(leg, inputSlot);
        }

        public override string RouteName
        {
            get { return "PFL Mon Input"; }
        }

        private readonly BitmapInfo _queue;
    }
}

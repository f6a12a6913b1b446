/*
 * The output driver paired with the virtual input driver: it passes 12 to the base, reports index
 * 1, and drives nothing.
 */
using PRIRORA.GpiIO;
using PRIRORA.Severity;

namespace KvmCard
{
    internal sealed class VirtualLightDriver : OutputDriverBase
    {
        private readonly SeverityTraceSource _logger;

        public VirtualLightDriver(SeverityTraceSource logger)
            : base(12)
        {
            _logger = logger;
        }

        public override int Index
        {
            get { return 1; }
        }

        /// <summary>
        /// There is no hardware to update, so output changes go no further than this call.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }

}

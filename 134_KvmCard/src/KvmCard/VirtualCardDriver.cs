using PRIRORA.GpiIO;
using PRIRORA.Severity;

namespace KvmCard
{
    internal sealed class VirtualCardDriver : InputDriverBase
    {
        private readonly SeverityTraceSource _logger;

        public VirtualCardDriver(SeverityTraceSource logger)
            : base(12)
        {
            _logger = logger;
        }

        /// <summary>
        /// Fixed index of 1 for this driver.
        /// </summary>
        public override int Index
        {
            get { return 1; }
        }
    }
}

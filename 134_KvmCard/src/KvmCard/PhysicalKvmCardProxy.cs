using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.KvmCard;
using PRIRORA.Severity;

namespace KvmCard
{
    /// <summary>
    /// Proxy for a card reported by the console, wrapping its input and light drivers.
    /// </summary>
    internal class PhysicalKvmCardProxy : KvmCardProxy
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("PhysicalKvmCardProxy", true);
        private readonly AssistantTokenBuilderType _ioWrapper;

        public PhysicalKvmCardProxy(string serial)
            : base(serial)
        {
            TeltanexProviderBuilderType driver = new TeltanexProviderBuilderType(Trace);
            QueueSiteBuilderType driverLights = new QueueSiteBuilderType(Trace);

            _ioWrapper = new AssistantTokenBuilderType(driver, driverLights);
        }

        /// <summary>
        /// Allocates this card's input/output in the given environment and sub-host domain.
        /// </summary>
        public override void BuildAndRegisterGpiIO(IEnvironment environment, SubHost gpiSubHostDomain)
        {
            _ioWrapper.AllocateTemplate(environment, gpiSubHostDomain);
        }

        /// <summary>
        /// Resets every output on this card; the manager calls this for all cards together.
        /// </summary>
        public override void ClearAllGpos()
        {
            _ioWrapper.SearchDevice.ResetAll();
        }
    }
}

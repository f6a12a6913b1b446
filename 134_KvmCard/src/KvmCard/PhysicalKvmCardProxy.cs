/*
 * Represents a physical KVM card, identified by its serial, by wrapping a card input driver and an
 * outputs driver in one GPI wrapper. Registration with the environment and clearing of outputs are
 * both delegated to that wrapper, so this proxy holds no output state of its own.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.KvmCard;
using PRIRORA.Severity;

namespace KvmCard
{
    internal class PhysicalKvmCardProxy : KvmCardProxy
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("PhysicalKvmCardProxy", true);
        private readonly KvmCardGpiIO _ioWrapper;

        public PhysicalKvmCardProxy(string serial)
            : base(serial)
        {
            KvmCardInputDriver driver = new KvmCardInputDriver(Trace);
            KvmOutputsDriver driverLights = new KvmOutputsDriver(Trace);

            // Both drivers receive the class-wide trace source, so messages from every physical
            // proxy share one trace name.
            _ioWrapper = new KvmCardGpiIO(driver, driverLights);
        }

        public override void BuildAndRegisterGpiIO(IEnvironment environment, SubHost gpiSubHostDomain)
        {
            _ioWrapper.Register(environment, gpiSubHostDomain);
        }

        public override void ClearAllGpos()
        {
            _ioWrapper.OutputDriver.ResetAll();
        }
    }
}

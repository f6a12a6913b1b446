/*
 * Gives the manager a virtual KVM card to use when the process is not on a console. It mirrors the
 * physical proxy exactly, except that it wraps driver types with no hardware behind them, so
 * registration and output clearing follow the same path through the wrapper.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.KvmCard;
using PRIRORA.Severity;

namespace KvmCard
{
    internal class VirtualKvmCardProxy : KvmCardProxy
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("VirtualKvmCardProxy", true);
        private readonly KvmCardGpiIO _ioWrapper;

        public VirtualKvmCardProxy(string serial)
            : base(serial)
        {
            VirtualCardDriver driverTrigger = new VirtualCardDriver(Trace);
            VirtualLightDriver driverLights = new VirtualLightDriver(Trace);

            // Because the same wrapper type is used as for physical cards, code that registers or
            // clears proxies needs no virtual-specific branch.
            _ioWrapper = new KvmCardGpiIO(driverTrigger, driverLights);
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

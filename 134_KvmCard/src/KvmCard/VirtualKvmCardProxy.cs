using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.KvmCard;
using PRIRORA.Severity;

namespace KvmCard
{
    internal class VirtualKvmCardProxy : KvmCardProxy
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("VirtualKvmCardProxy", true);
        private readonly AssistantTokenBuilderType _ioWrapper;

        public VirtualKvmCardProxy(string serial)
            : base(serial)
        {
            VirtualCardDriver driverTrigger = new VirtualCardDriver(Trace);
            VirtualLightDriver driverLights = new VirtualLightDriver(Trace);

            _ioWrapper = new AssistantTokenBuilderType(driverTrigger, driverLights);
        }

        /// <summary>
        /// Registers the virtual input/output the same way as a physical card.
        /// </summary>
        public override void BuildAndRegisterGpiIO(IEnvironment environment, SubHost gpiSubHostDomain)
        {
            _ioWrapper.AllocateTemplate(environment, gpiSubHostDomain);
        }

        /// <summary>
        /// Resets every output of the virtual drivers, which update no hardware.
        /// </summary>
        public override void ClearAllGpos()
        {
            _ioWrapper.SearchDevice.ResetAll();
        }
    }
}

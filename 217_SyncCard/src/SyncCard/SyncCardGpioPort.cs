/*
 * Pairs one GPI source with one GPI destination, and the destination sends its messages through
 * the supplied comms object. RegisterRoutableIO builds a device IO collection for the sub-host
 * domain. It registers the source against the first input's net IO and the destination against the
 * first output's, then registers the collection's net domains with the NetManager.
 */
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.SyncCard;
using PRIRORA.SyncCard.Gpi;

namespace SyncCard
{
    internal sealed class SyncCardGpioPort : GpioPort
    {
        private readonly PartitionEditorBuilderType m_gpiSource;
        private readonly QueueLoaderBuilderType m_gpiDest;

        public SyncCardGpioPort(SeverityTraceSource trace, IProvidesPortComms portComms)
        {
            m_gpiSource = new PartitionEditorBuilderType(trace);
            // The method group is bound here, so every later destination send goes through this
            // comms object.
            m_gpiDest = new QueueLoaderBuilderType(trace, portComms.SendMessageToHardware);
        }

        public PartitionEditorBuilderType GpiSource
        {
            get { return m_gpiSource; }
        }

        public QueueLoaderBuilderType GpiDest
        {
            get { return m_gpiDest; }
        }

        public override void RegisterRoutableIO(IEnvironment environment, SubHost subHostDomain)
        {
            var ioCollection = new DeviceIOCollection(subHostDomain, new QueueSettingsBuilderType());
            var registry = environment.Services.Get<GpiIORegistry>();
            // First() throws InvalidOperationException if the collection has no inputs, and the
            // same applies to outputs on the next line.
            registry.Sources.Register(m_gpiSource, ioCollection.Inputs.First().NetIO);
            registry.Dests.Register(m_gpiDest, ioCollection.Outputs.First().NetIO);
            environment.Services.Get<NetManager>().Domains.Register(ioCollection.NetDomains.ToArray());
        }
    }
}

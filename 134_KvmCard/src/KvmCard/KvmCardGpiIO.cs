/*
 * Pairs a GPI input driver and a GPO output driver with the network I/O that KvmCardIOBuilder
 * describes, so both can be registered with the environment's services.
 */
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using System.Linq;

namespace KvmCard
{  
    internal class KvmCardGpiIO
    {
        private readonly InputDriverBase inputDriver;
        private readonly OutputDriverBase outputDriver;

        public   KvmCardGpiIO( InputDriverBase inputDriver,
                               OutputDriverBase outputDriver)
        {
            this.inputDriver         = inputDriver;
            this.outputDriver     = outputDriver;
        }

        public OutputDriverBase OutputDriver => outputDriver;

        /// <summary>
        /// Only the first input and first output of the built collection are used, and First throws
        /// if either is empty. GpiIoRegistry and NetManager must already be available from
        /// environment.Services.
        /// </summary>
        public void Register(   IEnvironment environment,
                                SubHost subHost)
        {
            DeviceIOCollection ioCollection  = new DeviceIOCollection(subHost,
                                                new KvmCardIOBuilder());
            var registry = environment.Services.Get<GpiIoRegistry>();
            registry.Sources.Register(this.inputDriver, ioCollection.Inputs.First().NetIO);
            registry.Dests.Register(this.outputDriver,  ioCollection.Outputs.First().NetIO);
            environment.Services.Get<NetManager>().Domains.Register(ioCollection.NetDomains.ToArray());
        }
    }
}

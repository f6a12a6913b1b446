/*
 * Exposes the MADI connectors of an I/O range, built on GroupToken.propStoreMap with a default
 * TdmScheme, as router card hosts that share one resource factory.
 */
using AudioEngine;
using PRIRORA.IODevice;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using System;
using System.Linq;

namespace PRIRORA.LocalIO
{
    internal sealed class PageServiceRegistryTree : MadiIoRange
    {
        readonly ResourceFactoryRegistryTree resources;
        public PageServiceRegistryTree(ResourceFactoryRegistryTree resources, ConsoleSampleRateStatus sampleRateStatus) : base(GroupToken.propStoreMap, sampleRateStatus, default(TdmScheme)) { this.resources = resources; }
        public RouterCardHost[] JoinAspect()
        {
            // The indexed Select hands each connector its zero-based position as the host index.
            // Each call builds a new array of new hosts.
            return MadiConnectors.Select(CreateHost).ToArray();
        }
        private RouterCardHost CreateHost(MadiConnector connector, Int32 index)
        {
            return new RouterCardHost(index, resources, connector);
        }
    }
}

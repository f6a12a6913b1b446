using PRIRORA.ConsoleIO;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using Xunit;

namespace PRIRORA.Tests.ConsoleIO
{
    /// <summary>
    /// The console I/O domain lookup (which the audio server's subject conversions call): the I/O of a
    /// regularity's regular are the registered I/O domains in that regular's slot of the regularity's sub
    /// host, of the asked style. The slot is registered through the trigger I/O registry and taken away again.
    /// </summary>
    public class IoDomainLookupTests
    {
        [Fact]
        public void TheIODomainsOfARegularAreThoseOfItsSlotOfTheAskedStyle()
        {
            var registry = LocalTriggerIORegistryTests.Registry();
            DomainsManager domains = NetManager.Instance.Domains;
            var dest = new GpiSignalDest(3311, 1);
            var source = new GpiSelriFen(3311, 1);
            try
            {
                registry.RegisterRange(new TriggerSlotIORange(SubHostID.Event, 3311) { Dests = new IGpiDest[] { dest }, Sources = new IGpiSource[] { source } });
                Domain destIo = GpiIoRegistry.Instance.Dests.GetDomain(dest);
                Domain sourceIo = GpiIoRegistry.Instance.Sources.GetDomain(source);

                Domain[] dests = IoDomainLookup.GetIODomains(AssignerRegularity.PerEvent, 3311, IoStyle.Destination);
                Domain[] all = IoDomainLookup.GetIODomains(AssignerRegularity.PerEvent, 3311, IoStyle.Any);

                Assert.Equal(new[] { destIo }, dests);
                Assert.Contains(destIo, all);
                Assert.Contains(sourceIo, all);
                Assert.Empty(IoDomainLookup.GetIODomains(AssignerRegularity.PerEvent, 3312, IoStyle.Any));
            }
            finally
            {
                domains.Deregister(LocalTriggerIORegistryTests.SlotAddress(3311));
            }
        }
    }
}

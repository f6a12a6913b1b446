using System.Linq;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.Remote;
using PRIRORA.SolraLor;
using Xunit;

namespace PRIRORA.Tests.Routing.Remote
{
    public class RoutingQueryResultExtensionsTests
    {
        [Fact]
        public void Query_results_give_the_addresses_and_domains_their_address_strings_name_and_drop_the_rest()
        {
            var local = new Address(NetManager.Instance.LocalId);
            var results = new[]
            {
                new RoutingQueryResult { AddressString = local.ToString() },
                new RoutingQueryResult { AddressString = "not an address" },
                new RoutingQueryResult { AddressString = Address.FullyMasked.ToString() },
            };

            Assert.Equal(new[] { local }, results.GetAddresses().ToArray());
            Assert.Same(NetManager.Instance.Domains.GetDomain(local), results[0].GetDomain(NetManager.Instance.Domains));
            Assert.Null(results[1].GetDomain(NetManager.Instance.Domains));
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.ViewModels;
using PRIRORA.SolraLor;
using Xunit;

namespace PRIRORA.Tests.RoutingViewModels
{
    public class SelectionsOperationExtensionsTests
    {
        private static readonly Type Extensions = typeof(RoutingQueryResultViewModel).Assembly.GetType("Routing.ViewModels.SelectionsOperationExtensions", true);

        // A change of selection in the list at index 1 of a chain of two lists.
        private static object ChangeInChildList(List<RoutingQueryResultViewModel>[] lists, params RoutingQueryResultViewModel[] added)
        {
            var factoryType = typeof(RoutingQueryResultViewModel).Assembly.GetType("Routing.ViewModels.SelectionsOperationFactory`1", true).MakeGenericType(typeof(RoutingQueryResultViewModel));
            var factory = Activator.CreateInstance(factoryType, 1, (Func<int, IList<RoutingQueryResultViewModel>>)(index => lists[index]));
            return factoryType.GetMethod("Create").Invoke(factory, new object[] { 1, added.ToList(), new List<RoutingQueryResultViewModel>() });
        }

        private static RoutingQueryResultViewModel Selected(RoutingQueryResult result)
        {
            return new RoutingQueryResultViewModel(result) { IsSelected = true };
        }

        private static RoutingQueryResult Result(Address address, params RoutingQueryResult[] nested)
        {
            return new RoutingQueryResult { AddressString = address.ToString(), Arrangement = Arrangement.Contiguous, Nested = nested.ToList() };
        }

        [Fact]
        public void AThirdSelectionClearsTheEarlierOnesButTheGivenAddress()
        {
            var host = new HostID(0x12906);
            var a = Selected(Result(new Address(host, 1, 1)));
            var b = Selected(Result(new Address(host, 1, 2)));
            var c = Selected(Result(new Address(host, 1, 3)));
            var lists = new[] { new List<RoutingQueryResultViewModel>(), new List<RoutingQueryResultViewModel> { a, b, c } };

            Extensions.GetMethod("LimitSelection").Invoke(null, new[] { ChangeInChildList(lists, c), new Address(host, 1, 2) });

            Assert.Equal(new[] { false, true, true }, lists[1].Select(result => result.IsSelected));
        }

        [Fact]
        public void AChangeUnderASelectedContiguousParentOfSeveralDomainsIsInAMultiChildGate()
        {
            var host = new HostID(0x12906);
            var parentResult = Result(new Address(host, 1), Result(new Address(host, 1, 1)), Result(new Address(host, 1, 2)));
            var parent = Selected(parentResult);
            var lists = new[] { new List<RoutingQueryResultViewModel> { parent }, parent.ChildDomains };
            var isInGate = Extensions.GetMethod("IsInMultiChildAndGate");

            Assert.True((bool)isInGate.Invoke(null, new[] { ChangeInChildList(lists) }));

            parentResult.Arrangement = Arrangement.Disparate;
            Assert.False((bool)isInGate.Invoke(null, new[] { ChangeInChildList(lists) }));
        }
    }
}

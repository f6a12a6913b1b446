using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.ViewModels;
using PRIRORA.SolraLor;
using Xunit;

namespace PRIRORA.Tests.MelleNor
{
    /// <summary>
    /// The XY grid's query result filters (internal, reached by reflection).
    /// </summary>
    public class RoutingQueryResultFiltersTests
    {
        private static IEnumerable<RoutingQueryResultViewModel> Call(string name, params object[] arguments)
        {
            Type type = Type.GetType("MelleNor.ViewModels.Live.RoutingQueryResultFilters, PRIRORA.MelleNor.ViewModels.Live", true);
            MethodInfo method = type.GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic);
            return ((IEnumerable<RoutingQueryResultViewModel>)method.Invoke(null, arguments)).ToList();
        }

        private static RoutingQueryResult Result(Address address, string name)
        {
            return new RoutingQueryResult { AddressString = address.ToString(), DisplayName = name };
        }

        private static RoutingQueryResultViewModel Node(Address address, string name)
        {
            return new RoutingQueryResultViewModel(Result(address, name));
        }

        [Fact]
        public void FilterByHostKeepsTheResultsOnThatHostAndSubHost()
        {
            var results = new[]
            {
                Node(new Address(new HostID(0x2906), 1, 1), "match"),
                Node(new Address(new HostID(0x2907), 1, 1), "other host"),
                Node(new Address(new HostID(0x2906), 2, 1), "other sub-host"),
            };

            Assert.Equal(new[] { "match" }, Call("FilterByHost", results, (ushort)0x2906, (ushort)1).Select(r => r.LeastNestedWrappedQueryResult.DisplayName));
        }

        [Fact]
        public void FilterByIOIndexKeepsTheResultsOfThatIO()
        {
            var host = new HostID(0x2906);
            var results = new[] { Node(new Address(host, 1, 1, IoStyle.Source, 3), "In3"), Node(new Address(host, 1, 1, IoStyle.Source, 4), "In4") };

            Assert.Equal(new[] { "In4" }, Call("FilterByIOIndex", results, (ushort)4).Select(r => r.LeastNestedWrappedQueryResult.DisplayName));
        }

        [Fact]
        public void ComponentsKeepsTheResultsWhoseAddressIsAComponent()
        {
            var host = new HostID(0x2906);
            var results = new[] { Node(new Address(host, 1, 1, IoStyle.Source, 1), "In1"), Node(new Address(host, 1, 1, IoStyle.Source, 1, 2), "In1 R") };

            Assert.Equal(new[] { "In1 R" }, Call("Components", (object)results).Select(r => r.LeastNestedWrappedQueryResult.DisplayName));
        }

        [Fact]
        public void VisibleDomainsWalksTheFirstFilteredTreeWithoutTheHiddenDomains()
        {
            var host = new HostID(0x2906);
            var root = Result(new Address(host, 1, 1), "card");
            var hidden = Result(new Address(host, 1, 1, IoStyle.Source, 2), "In2");
            hidden.IsHidden = true;
            root.Nested = new List<RoutingQueryResult> { Result(new Address(host, 1, 1, IoStyle.Source, 1), "In1"), hidden };
            var query = new RoutableDomainsQueryViewModel(null, null);
            query.FilteredResults.Add(new List<RoutingQueryResultViewModel> { new RoutingQueryResultViewModel(root) });

            Assert.Equal(new[] { "card", "In1" }, Call("VisibleDomains", query).Select(r => r.LeastNestedWrappedQueryResult.DisplayName));
        }
    }
}

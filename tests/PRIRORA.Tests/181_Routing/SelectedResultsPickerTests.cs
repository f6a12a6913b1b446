using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.ViewModels;
using PRIRORA.Routing.ViewModels.ResultPicking;
using Xunit;

namespace PRIRORA.Tests.RoutingViewModels
{
    public class SelectedResultsPickerTests
    {
        private static IPicksQueryResults Picker(params RoutingQueryResultViewModel[] selected)
        {
            var type = typeof(RoutingQueryResultViewModel).Assembly.GetType("Routing.ViewModels.SelectedResultsPicker", true);
            return (IPicksQueryResults)Activator.CreateInstance(type, new object[] { (IEnumerable<RoutingQueryResultViewModel>)selected });
        }

        private static RoutingQueryResult Result(string address, bool routable, params RoutingQueryResult[] nested)
        {
            return new RoutingQueryResult { AddressString = address, SubjectIsRoutable = routable, IsCollapsible = true, Nested = nested.ToList() };
        }

        [Fact]
        public void PicksTheMostNestedResultOfEachSelectionWhenTheLastIsRoutable()
        {
            var desk = new RoutingQueryResultViewModel(Result("Desk", true));
            var stage = new RoutingQueryResultViewModel(Result("Stage", false, Result("Stage.In1", true)));

            Assert.Equal(new[] { "Desk", "Stage.In1" }, Picker(desk, stage).PickResults(new PickResultsOptions()).Select(r => r.AddressString));
        }

        [Fact]
        public void PicksNothingWhenTheLastSelectionIsNotRoutable()
        {
            var desk = new RoutingQueryResultViewModel(Result("Desk", true));
            var stage = new RoutingQueryResultViewModel(Result("Stage", false, Result("Stage.In1", false)));

            Assert.Empty(Picker(desk, stage).PickResults(new PickResultsOptions()));
            Assert.Empty(Picker().PickResults(new PickResultsOptions()));
        }
    }
}

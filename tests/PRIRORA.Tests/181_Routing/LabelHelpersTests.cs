using System.Linq;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.ViewModels;
using PRIRORA.Routing.ViewModels.MelleNor;
using PRIRORA.SolraLor;
using Xunit;

namespace PRIRORA.Tests.RoutingViewModels
{
    public class LabelHelpersTests
    {
        private static RoutingQueryResultViewModel Component(ushort io, ushort component, string label)
        {
            var address = new Address(new HostID(0x12906), 1, 1, IoStyle.Source, io, component);
            return new RoutingQueryResultViewModel(new RoutingQueryResult { AddressString = address.ToString(), Label = label });
        }

        [Fact]
        public void EachIoLabelOfOneDeviceTakesTheLabelsOfItsComponents()
        {
            var components = new[] { Component(1, 1, "L"), Component(1, 2, "R/A"), Component(2, 1, "M") };

            Assert.Equal(new[] { "In1 L", "In1 R|A", "In2 M" }, LabelHelpers.AttachComponentsToDisplayLabels(new[] { "In1", "In2" }, components).ToArray());
        }
    }
}

using System;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Data;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.FrontPanel.Data
{
    public class BayInsertAndRoutePointViewModelTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static AssignerScope Scope(string prefix)
        {
            lock (typeof(TheAssigner))
                if (TheAssigner.TheAssigner == null)
                    new TestAssigner();
            return new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = prefix };
        }

        [Fact]
        public void TheRoutePointLedsLoadUnderTheirRouteNamesInTheGivenScope()
        {
            var prefix = "RoutePoints.Test." + Guid.NewGuid() + ".";
            var points = new RoutePointAvailabilityViewModel();

            points.LoadInScope(Scope(prefix));

            Assert.Equal(prefix + "RouteCompKey", points.CompressorKey.ControlId.Name);
            Assert.Equal(prefix + "RouteInsertBReturn", points.InsertBReturn.ControlId.Name);
        }

        [Fact]
        public void TheBayInsertPointLoadsItsRoutesSwitchAndInsertBoxInTheGivenScope()
        {
            var prefix = "BayInsert.Test." + Guid.NewGuid() + ".";
            var insert = new BayInsertPointViewModel();

            insert.LoadInScope(Scope(prefix));

            Assert.Equal(prefix + "SendRoutes", insert.SendRoutes.ControlId.Name);
            Assert.Equal(prefix + "InsertButton", insert.InsertButton.ControlId.Name);
            Assert.StartsWith(prefix, insert.InsertBox.InsertBoxLed.ControlId.Name);
            Assert.EndsWith("InsertBox", insert.InsertBox.InsertBoxLed.ControlId.Name);
        }
    }
}

using System;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Data.IOSetup;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.FrontPanel.Data.IOSetup
{
    public class DualDomainRoutingReportingViewModelTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void TheDanteRoutingResourcesLoadUnderTheReceiveAndTransmitPrefixes()
        {
            lock (typeof(TheAssigner))
                if (TheAssigner.TheAssigner == null)
                    new TestAssigner();
            var prefix = "IOSetup.Test." + Guid.NewGuid() + ".";
            var reporting = new DualDomainRoutingReportingViewModel();

            reporting.LoadInScope(new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = prefix });

            Assert.Equal(prefix + "DanteRx.ProjectedUsage", reporting.DanteReceive.ProjectedUsage.ControlId.Name);
            Assert.Equal(prefix + "DanteRx.AllocatedUsage", reporting.DanteReceive.AllocatedUsage.ControlId.Name);
            Assert.Equal(prefix + "DanteTx.ProjectedHeadroom", reporting.DanteTransmit.ProjectedHeadroom.ControlId.Name);
        }
    }
}

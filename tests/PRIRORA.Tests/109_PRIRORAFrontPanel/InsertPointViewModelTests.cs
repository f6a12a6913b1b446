using System;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Data;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.FrontPanel.Data
{
    public class InsertPointViewModelTests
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
        public void TheInsertPointLoadsItsContextEffectAndButtonUnderTheirOwnScopes()
        {
            var prefix = "InsertPoint.Test." + Guid.NewGuid() + ".";
            var insert = new InsertPointViewModel();

            insert.LoadInScope(Scope(prefix));

            Assert.Equal(prefix + "InsertContext.SendRoutes", insert.SendRoutes.ControlId.Name);
            Assert.Equal(prefix + "InsertContext.FXImage.FxOnOff", insert.InsertedEffect.OnStatus.ControlId.Name);
            Assert.Equal(prefix + "Insert.InsertButton", insert.InsertButton.ControlId.Name);
            Assert.StartsWith(prefix + "Insert.", insert.InsertBox.InsertBoxLed.ControlId.Name);
        }
    }
}

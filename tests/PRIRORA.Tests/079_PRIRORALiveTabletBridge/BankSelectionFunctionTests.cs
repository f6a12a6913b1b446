using System;
using PRIRORA.AssignerLib;
using PRIRORA.LiveTabletBridge.MVVM;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.LiveTabletBridge
{
    /// <summary>
    /// The tablet's bank buttons: a pressed bank stays lit through the layer updates that follow.
    /// </summary>
    public class BankSelectionFunctionTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        public BankSelectionFunctionTests()
        {
            Assert.NotNull(s_assigner.Value);
        }

        [Fact]
        public void APressedBankStaysLitWhenItsStripRegularIsNotItsBankIndex()
        {
            // The button of strip 7971 stands for bank 2 of layer 1.
            var function = new BankSelectionFunction("BankSelectionFunctionTests.bankfunc", AssignerRegularity.PerBay, 7971, 0, 1, 2, null);
            var control = new EventAssignerControl("BankSelectionFunctionTests.BankButton", AssignerRegularity.PerConsole, 0, 0);
            s_assigner.Value.AssignById(control, function.Id);
            function.SetIsCurrentDisplayLayerActiveLayer(true);

            control.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            Assert.Equal(LedStatus.On, Assert.IsType<LedValueEventArgs>(function.LastDisplayedValue).LedStatus);

            function.SetIsCurrentDisplayLayerActiveLayer(true);

            Assert.Equal(LedStatus.On, Assert.IsType<LedValueEventArgs>(function.LastDisplayedValue).LedStatus);
        }
    }
}

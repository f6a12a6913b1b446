using System;
using InsertPointViewModel = ChannelView.ViewModels.Live.Common.InsertPointViewModel;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.ChannelView.ViewModels.Live
{
    /// <summary>
    /// A strip's insert point (027, on 253's StripRouting): its route controls and effect load under
    /// "InsertContext" plus its name, its insert box under "Insert" plus its name, in the caller's scope.
    /// (The strip routing it is handed holds a real value, which needs WPF at run time: it gets none.)
    /// </summary>
    public class InsertPointTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<TheAssigner> s_assigner = new Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        [Fact]
        public void AnInsertPointsControlsLoadUnderItsContextPrefixAndItsBoxUnderItsInsertPrefix()
        {
            Assert.NotNull(s_assigner.Value);
            var prefix = "Strip.027i." + System.Threading.Interlocked.Increment(ref s_next) + ".";
            var insert = new InsertPointViewModel(null, "A");

            insert.LoadInScope(new AssignerScope { Regularity = AssignerRegularity.PerChan, Regular = 2, NamePrefix = prefix });

            Assert.Equal("Insert A", insert.Title);
            Assert.Equal(prefix + "InsertContextA.InsertLedOut", insert.OutRouteStatus.ControlId.Name);
            Assert.Equal(prefix + "InsertContextA.InsertLedIn", insert.InRouteStatus.ControlId.Name);
            Assert.Equal(prefix + "InsertContextA.SendRoutes", insert.SendRoutes.ControlId.Name);
            Assert.Equal(prefix + "InsertContextA.ReturnRoutes", insert.ReturnRoutes.ControlId.Name);
            Assert.Equal(prefix + "InsertA.InsertBox", insert.InsertBox.InsertBoxLed.ControlId.Name);
            Assert.Equal(2, insert.SendRoutes.ControlId.Regular);
        }
    }
}

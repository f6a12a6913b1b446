using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.TabletBridge;
using PRIRORA.TabletBridge;
using Xunit;

namespace PRIRORA.Tests.TabletBridge
{
    /// <summary>
    /// The bridge's hidden function, to which the assigner hands the tablets' connection events.
    /// </summary>
    public class TabletConnectionAssignerFunctionTests
    {
        private sealed class TabletTestAssigner : LocalAssigner
        {
            public TabletTestAssigner() : base(100, 100) { }
        }

        /// <summary>One assigner per process: every test uses this one.</summary>
        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TabletTestAssigner(); });

        [Fact]
        public void TabletConnectionEventsReachTheOwnersCallback()
        {
            TabletDataValueEventArgs received = null;
            Assert.NotNull(s_assigner.Value);
            var function = new TabletConnectionAssignerFunction("TabletConnection.101", AssignerRegularity.PerConsole, 0, 0, args => received = args);
            var control = new EventAssignerControl("TabletConnectionControl.101", AssignerRegularity.PerConsole, 0, 0);
            s_assigner.Value.AssignById(control, function.Id);

            control.Send(new TabletDataValueEventArgs(new TabletConnectionData { TabletName = "Tablet 7", InstanceId = 7 }));

            Assert.Equal("Tablet 7", Assert.Single(received.Connections).TabletName);
        }
    }
}

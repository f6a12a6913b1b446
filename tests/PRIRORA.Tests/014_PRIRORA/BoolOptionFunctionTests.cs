using System;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.CentreSectionLib;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.AudioServerCommon
{
    /// <summary>
    /// The centre section's option switches (014's BoolOptionFunction): a press on an assigned control changes the
    /// option and tells its listeners at once.
    /// </summary>
    public class BoolOptionFunctionTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        [Fact]
        public void PressingTheOptionSwitchRaisesOptionChanged()
        {
            Assert.NotNull(s_assigner.Value);
            var option = new BoolOptionFunction("BoolOptionFunctionTests.AutoMuteSafe", AssignerRegularity.PerConsole, 0, 0,
                                                new[] { "AMS", "AutoMuteSafe" }, BoolValueEventArgs.False);
            int changes = 0;
            option.OptionChanged += (s, e) => changes++;
            var control = new EventAssignerControl("BoolOptionFunctionTests.Switch", AssignerRegularity.PerConsole, 0, 0);
            s_assigner.Value.AssignById(control, new FunctionId("BoolOptionFunctionTests.AutoMuteSafe", AssignerRegularity.PerConsole, 0, 0));

            int before = changes;
            control.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            Assert.True(changes > before);
        }
    }
}

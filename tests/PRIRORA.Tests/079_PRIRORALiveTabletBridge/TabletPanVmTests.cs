using System;
using PRIRORA.AssignerLib;
using PRIRORA.LiveTabletBridge.MVVM.PathProcessing;
using PRIRORA.NetworkTypes;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.LiveTabletBridge
{
    /// <summary>
    /// The tablet's pan page on functions of the local assigner: the labels, the pan display and the
    /// theta pan are bound under the instance's "Pan." scope, and the theta pan shows the display's
    /// height.
    /// </summary>
    [Collection("ConsoleHardwareConfig")]
    public class TabletPanVmTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class NameFunction : AssignerFunction
        {
            public NameFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            public void SendText(string text) => SendToDisplays(new TextValueEventArgs(text));

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        private static readonly Lazy<TheAssigner> s_assigner = new Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        private static string Unique(string name) => name + ".079p." + System.Threading.Interlocked.Increment(ref s_next) + ".";

        [Fact]
        public void The_pan_page_binds_its_labels_display_and_theta_pan_under_the_instance_pan_scope()
        {
            var assigner = s_assigner.Value;
            var prefix = Unique("Tablet");
            var page = new TabletPanVm(prefix);
            page.Load();
            var pan = page.PanViewModel;
            var name = new NameFunction(Unique("LeftRight"));
            assigner.AssignById(pan.LeftRightLabel.ControlId, name.Id);

            name.SendText("L 20");

            Assert.Equal(prefix + "Pan.LeftRightLabel", pan.LeftRightLabel.ControlId.Name);
            Assert.Equal("L 20", pan.LeftRightLabel.Value);
            Assert.Equal(prefix + "Pan.GraphLeftRight", pan.PanDisplay.GraphLeftRight.ControlId.Name);
            Assert.Equal(prefix + "Pan.ThetaAngle", pan.ThetaPan.PanAngle.ControlId.Name);
            Assert.Same(pan.PanDisplay.GraphHeight, pan.ThetaPan.PanHeight);
        }
    }
}

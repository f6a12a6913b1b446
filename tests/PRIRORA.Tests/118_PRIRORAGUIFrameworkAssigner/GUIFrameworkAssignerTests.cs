using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.GUIFramework.Assigner
{
    /// <summary>
    /// The view models behind the part's views (the WPF views themselves do not run here).
    /// </summary>
    public class GUIFrameworkAssignerTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>A switch function that records what its control sends.</summary>
        private sealed class RecordingFunction : AssignerFunction
        {
            public readonly List<ValueEventArgs> Inputs = new List<ValueEventArgs>();

            public RecordingFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsSwitch, null,
                       InputValidity.InputValid, OutputValidity.OutputValid, addFunction: true) { }

            protected override void Input(ValueEventArgs e)
            {
                Inputs.Add(e);
            }
        }

        public GUIFrameworkAssignerTests()
        {
            lock (typeof(TheAssigner))
            {
                if (TheAssigner.TheAssigner == null)
                    new TestAssigner();
            }
        }

        [Fact]
        public void ATextFieldShowsItsFunctionsTextAndSubmitsWhatIsTyped()
        {
            string received = null;
            var function = new TextAssignerFunction("ChannelName.118", AssignerRegularity.PerConsole, 0, 0, new TextValueEventArgs("Input 1"), t => received = t);
            var field = new ValueDisplayStringViewModel();

            field.BuildAssignerControl(new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = "Strip.118." }, "Name");
            Assert.True(field.AssignControlToFunction(new NetworkFunctionId(function.Id)));
            Assert.Equal("Input 1", field.InputText);

            field.InputText = "Vox";
            field.SubmitInput();

            Assert.Equal("Vox", received);
        }

        /// <summary>
        /// The LED switch connector (and the function panels) send a press in halves: the pre-press
        /// when the switch goes down, the release when it comes up.
        /// </summary>
        [Fact]
        public void ALedSwitchSendsAPressInHalvesToItsFunction()
        {
            var function = new RecordingFunction("Select.118");
            var button = new LedSwitchAssignerControlViewModel();

            button.BuildAssignerControl(new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = "Strip.118." }, "Select");
            Assert.True(button.AssignControlToFunction(new NetworkFunctionId(function.Id)));
            button.SendPrePress();
            button.SendRelease();

            Assert.Equal(new[] { SwitchEventType.PrePress, SwitchEventType.Release },
                         function.Inputs.OfType<SwitchValueEventArgs>().Select(s => s.SwitchValue).ToArray());
        }
    }
}

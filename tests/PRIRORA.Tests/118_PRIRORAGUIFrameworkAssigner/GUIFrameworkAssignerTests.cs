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
    }
}

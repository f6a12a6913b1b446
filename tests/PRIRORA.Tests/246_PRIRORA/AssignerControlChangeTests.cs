using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.UIFramework.Assigner
{
    /// <summary>
    /// What the real-valued controls' users follow on every control. The real controls themselves
    /// are not run here: their value (245's RealValueViewModel) holds WPF validation rules, which
    /// Mono lacks.
    /// </summary>
    public class AssignerControlChangeTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>A level from 0 to 100 that takes no input of its own.</summary>
        private sealed class LevelFunction : RealAssignerFunction
        {
            public LevelFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsReal, 25, 0, 100)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        private static readonly Lazy<TheAssigner> s_assigner = new Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        public AssignerControlChangeTests()
        {
            Assert.NotNull(s_assigner.Value);
        }

        private static string Unique(string name) => name + ".246r." + System.Threading.Interlocked.Increment(ref s_next) + ".";

        private static AssignerScope Scope(string prefix) => new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = prefix };

        [Fact]
        public void AControlReportsEachChangeOfItsFunctionsValidityAndColour()
        {
            var function = new LevelFunction(Unique("Level"));
            var control = new LedAssignerControlViewModel();
            var changes = new List<string>();
            control.InputValidityChanged += (s, e) => changes.Add("input " + control.InputValid);
            control.OutputValidityChanged += (s, e) => changes.Add("output " + control.OutputValid);
            control.MainColourChanged += (s, e) => changes.Add("colour " + control.MainColour);
            control.BuildAssignerControl(Scope(Unique("Strip")), "Level");
            control.AssignControlToFunction(new NetworkFunctionId(function.Id));
            changes.Clear();

            function.SetInputValidity(InputValidity.InputInvalid);
            function.SetOutputValidity(OutputValidity.OutputInvalid);
            function.SetBaseColour(LedColourType.Blue);
            function.SetBaseColour(LedColourType.Blue);

            Assert.Equal(new[] { "input InputInvalid", "output OutputInvalid", "colour Blue" }, changes);
        }
    }
}

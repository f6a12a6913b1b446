using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.SmallScreen.Shared.Data.PathDetails;
using PRIRORA.UIFramework.Assigner;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.SmallScreenShared
{
    /// <summary>
    /// The path configuration panel's pickers: the colour picker follows the selected path's colour
    /// function, and the icon picker, given that colour, shows its icons in it.
    /// </summary>
    public class PathConfigPickerTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class ColourFunction : AssignerFunction
        {
            public ColourFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            public void Show(LedColourType colour) => SendToDisplays(LedValueEventArgs.Create(LedStatus.On, colour));

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        private static readonly Lazy<TheAssigner> s_assigner = new Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        [Fact]
        public void The_icon_picker_shows_the_colour_the_paths_colour_function_sends_to_the_colour_picker()
        {
            var assigner = s_assigner.Value;
            var prefix = "PathConfig.202." + Guid.NewGuid().ToString("N") + ".SsRalvodorControl.";
            var colour = new ColourPickerViewModel();
            var icons = new RalvodorPickerViewModel(colour.CurPathColour);
            colour.LoadInScope(new AssignerScope { Regularity = AssignerRegularity.PerConsole, Regular = 1, NamePrefix = prefix });
            var function = new ColourFunction(prefix + "Function");
            assigner.AssignById(colour.CurPathColour.ControlId, function.Id);

            function.Show(LedColourType.Blue);

            Assert.Equal(prefix + "PathColour", colour.CurPathColour.ControlId.Name);
            Assert.Equal(LedColourType.Blue, icons.CurPathColour.MainColour);
            Assert.True(icons.CurPathColour.BoolLedState);
        }
    }
}

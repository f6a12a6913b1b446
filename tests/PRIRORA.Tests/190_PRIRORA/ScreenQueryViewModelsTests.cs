using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.ChannelView.ViewModels.Live.ScreenQuery;
using PRIRORA.NetworkTypes;
using PRIRORA.SetupMenu.ViewModels.Live;
using PRIRORA.UIFramework.Assigner;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.ScreenQuery.ViewModels.Live
{
    /// <summary>
    /// The screen query view models (190) on functions of the local assigner: the grid of query
    /// slots and the bus type selectors of its menu.
    /// </summary>
    public class ScreenQueryViewModelsTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>Takes what its controls send and displays what the test gives it.</summary>
        private sealed class EchoFunction : AssignerFunction
        {
            public readonly List<ValueEventArgs> Inputs = new List<ValueEventArgs>();

            public EchoFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
                Inputs.Add(e);
            }
        }

        private static readonly Lazy<TheAssigner> s_assigner = new Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        public ScreenQueryViewModelsTests()
        {
            Assert.NotNull(s_assigner.Value);
        }

        private static EchoFunction Assign(AssignerControlViewModel viewModel)
        {
            var function = new EchoFunction("Echo.190." + System.Threading.Interlocked.Increment(ref s_next));
            s_assigner.Value.AssignById(viewModel.ControlId, function.Id);
            return function;
        }

        private static int Presses(EchoFunction function) =>
            function.Inputs.OfType<SwitchValueEventArgs>().Count(e => e.SwitchValue == SwitchEventType.Press);

        [Fact]
        public void EachPlaceOfTheQueryGridIsASlotOfItsOwnIndexShowingItsPath()
        {
            var grid = new ScreenQueryConfigurationViewModel();
            grid.Load();
            var slot = grid.Slots[2][3];
            var query = Assign(slot.Query);
            var name = Assign(slot.PathName);

            query.SendToDisplays(LedStatus.On.ToLedValueEventArgs());
            name.SendToDisplays(new StringListValueEventArgs(new List<string> { "Vox 1" }));
            slot.Query.SendPress();

            Assert.Equal(5, grid.Slots.Count);
            Assert.All(grid.Slots, row => Assert.Equal(12, row.Count));
            Assert.Equal("ScreenQueryControls.Query", slot.Query.ControlId.Name);
            Assert.Equal(27, slot.Query.ControlId.Index);
            Assert.True(slot.Query.BoolLedState);
            Assert.Equal("Vox 1", slot.PathName.Value);
            Assert.Equal(1, Presses(query));
        }

        [Fact]
        public void TheScreenQueryMenusBusTypeSelectorsFollowTheirFunctions()
        {
            var menu = new ScreenQueryMenuViewModel();
            menu.Load();
            var auxes = Assign(menu.SelectAuxes);

            auxes.SendToDisplays(LedStatus.On.ToLedValueEventArgs());
            menu.SelectAuxes.SendPress();

            Assert.Equal("ScreenQueryControls.SelectAux", menu.SelectAuxes.ControlId.Name);
            Assert.Equal("ScreenQueryControls.SelectVca", menu.SelectVcas.ControlId.Name);
            Assert.True(menu.SelectAuxes.BoolLedState);
            Assert.Equal(1, Presses(auxes));
        }
    }
}
